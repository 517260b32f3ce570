using System.ComponentModel;

using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    /// View model that allows UI setting measurement mode for selected measurement protocol step and exposes it with property IsFastMode.
    /// Additionally it exposes other read-only properties:
    /// IsFastModeEnabled,  true if Fast Mode is available
    /// FastModeDescription and PrecisionModeDescription, descriptions of measurement modes
    /// </summary>
    internal class MeasurementModeViewModel<T> : ProtocolStepControlViewModel<T>, IMeasurementModeViewModel where T : MeasurementStep
    {
        public MeasurementModeViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            // Fast mode is stored in the model as ContinuousMode, so its validation errors are
            // mapped to this property.
            ValidationManager.PropertyMapper.AddPropertyMapping("IsFastMode", "ContinuousMode");
        }

        /// <summary>
        /// True if fast mode is selected, false if precision is selected
        /// </summary>
        public bool IsFastMode
        {
            get
            {
                return ModelOrDummy.ContinuousMode;
            }
            set
            {
                ModelOrDummy.ContinuousMode = value;
                OnPropertyChanged(() => IsFastMode);
                OnModelChanged();
            }
        }

        public bool IsFastModeEnabled
        {
            get
            {
                // currently always enabled
                return true;
            }
        }

        /// <summary>
        /// Description of fast mode
        /// </summary>
        public string FastModeDescription
        {
            get
            {
                return Reader_Domain.MeasurementModeFast;
            }
        }

        public string PrecisionModeDescription
        {
            get
            {
                // Without rules, the type is treated as None, giving an empty description.
                switch (ProtocolRules != null ? ProtocolRules.CapabilityKnowledge.PrecisionMeasurementModeType : PrecisionMeasurementModeType.None)
                {
                    case PrecisionMeasurementModeType.Slow:
                        // The wording depends on the instrument: "Slow" capability is labelled
                        // precision and "Normal" is labelled normal.
                        return Reader_Domain.MeasurementModePrecision;

                    case PrecisionMeasurementModeType.Normal:
                        return Reader_Domain.MeasurementModeNormal;
                }

                // None or an unknown type gives no label; IsMeasurementModeSelectable is then
                // false as well.
                return string.Empty;
            }
        }

        public bool IsMeasurementModeSelectable
        {
            get
            {
                if (ProtocolRules == null)
                {
                    return false;
                }
                
                // Mode choice is offered only when the instrument has some non-fast mode.
                return ProtocolRules.CapabilityKnowledge.PrecisionMeasurementModeType != PrecisionMeasurementModeType.None;
            }
        }

        protected override void OnProtocolStepSet()
        {
            OnPropertyChanged(() => IsFastMode);
        }

        protected override void OnProtocolRulesSet()
        {
            // Descriptions and selectability depend only on the rules, so they are raised here and
            // not on step change.
            base.OnProtocolRulesSet();

            OnPropertyChanged(() => FastModeDescription);
            OnPropertyChanged(() => PrecisionModeDescription);
            OnPropertyChanged(() => IsMeasurementModeSelectable);
        }
    }
}
