/*
 * Base for multi-entity view models of wavelength entities. It publishes excitation and emission
 * wavelength bounds for the UI to bind to. The bounds are recomputed when protocol rules are set
 * and whenever the entity view model raises ModelChanged. Dummy steps get fixed bounds of 0 to
 * 10000 instead of limits from ValidationUtils. The ModelChanged subscription made in the
 * constructor is removed again in Dispose.
 */
using System;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    /// Provides functionality for managing instances of a Wavelength entity.
    /// </summary>
    /// <typeparam name="TStep">The measurement step in which the entity resides.</typeparam>
    /// <typeparam name="TEntity">The entity whose instances are managed by this ViewModel.</typeparam>
    public abstract class MultiWavelengthViewModel<TStep, TEntity> : MultiEntityViewModel<TStep, TEntity>
        where TStep : MeasurementStep
        where TEntity : Entity
    {
        public MultiWavelengthViewModel(ProtocolStepViewModel<TStep> stepViewModel)
            : base(stepViewModel)
        {
            // Keeps the bounds in step with model edits; Dispose unhooks this handler.
            EntityViewModel.ModelChanged += EntityViewModel_ModelChanged;
        }
        public int ExcitationWavelengthMin
        {
            get
            {
                return Get<int>();
            }
            private set
            {
                // The bounds are recomputed only when Set returns true.
                if (!Set(value))
                {
                    return;
                }
                UpdateMinAndMaxValues();
            }
        }

        public int ExcitationWavelengthMax 
        {
            get
            {
                return Get<int>();
            }
            private set
            {
                if (!Set(value))
                {
                    return;
                }
                UpdateMinAndMaxValues();
            }
        }

        public int EmissionWavelengthMin
        {
            get
            {
                return Get<int>();
            }
            private set
            {
                if (!Set(value))
                {
                    return;
                }
                UpdateMinAndMaxValues();
            }
        }

        public int EmissionWavelengthMax
        {
            get
            {
                return Get<int>();
            }
            private set
            {
                if (!Set(value))
                {
                    return;
                }
                UpdateMinAndMaxValues();
            }
        }

        /// <summary>
        /// Dummy steps bypass limit lookup here and validation in derived classes.
        /// </summary>
        protected bool IsValidationDisabled
        {
            get
            {
                return ModelOrDummy.Type == StepType.Dummy;
            }
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            // Runs after the base so the new rules are in place before the limits are read.
            UpdateMinAndMaxValues();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    EntityViewModel.ModelChanged -= EntityViewModel_ModelChanged;
                }
            }

            // Call base class implementation.
            base.Dispose(disposing);
        }

        private void UpdateMinAndMaxValues()
        {
            // Fallback bounds used only when validation is disabled; otherwise the out parameters
            // overwrite all four.
            int excitationMin = 0;
            int excitationMax = 10000;
            int emissionMin = 0;
            int emissionMax = 10000;
            int unused;
            
            if (!IsValidationDisabled)
            {                
                // The last two limits are not needed here and are discarded.
                ValidationUtils.GetWavelengthLimits(ProtocolRules, Model, out excitationMin, out excitationMax,
                                                    out emissionMin, out emissionMax, out unused, out unused);
            }

            // Each assignment goes through its setter, which recomputes only when Set returns
            // true.
            ExcitationWavelengthMin = excitationMin;
            ExcitationWavelengthMax = excitationMax;
            EmissionWavelengthMin = emissionMin;
            EmissionWavelengthMax = emissionMax;
        }

        private void EntityViewModel_ModelChanged(object sender, EventArgs e)
        {
            UpdateMinAndMaxValues();
        }
    }
}
