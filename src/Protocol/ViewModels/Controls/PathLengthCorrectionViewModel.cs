using System.Linq.Expressions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    /// Provides functionality that is common for all measurement steps
    /// that can possibly reflect on path-length correction.
    /// Designed to be used with an aggregation pattern to provide this
    /// functionality to the client ViewModel.
    /// </summary>
    /// <typeparam name="T">The step to which this ViewModel will represent.
    /// Steps that do not have an option for performing path-length
    /// correction should not derive from, and should not use this ViewModel.
    /// </typeparam>
    internal class PathLengthCorrectionViewModel<T> : ProtocolStepControlViewModel<T>,
                                                      IPathLengthCorrectionViewModel
                                                      where T : PhotometricMeasurementStep
    {
        public PathLengthCorrectionViewModel(ProtocolStepViewModel<T> stepViewModel)
                                            : base(stepViewModel)
        {
            // Maps the view property to the model property name as the model spells it.
            ValidationManager.PropertyMapper.AddPropertyMapping("IsPathLengthCorrectionUsed", "PathLenghtCorrection");
        }

        public bool IsPathLengthCorrectionUsed
        {
            get { return ModelOrDummy.PathLenghtCorrection; }

            set
            {
                ModelOrDummy.PathLenghtCorrection = value;
                OnPropertyChanged();
                OnModelChanged();
            }
        }

        public bool IsPathLengthCorrectionSelectable 
        {
            get
            {
                // Without rules or a model, correction is never offered.
                if ((ProtocolRules == null) || (Model == null))
                {
                    return false;
                }
                // Requires both the capability to support it for this step and the rules to allow
                // it for the step's Id.
                return ProtocolRules.CapabilityKnowledge.IsPathLengthCorrectionSelectable(Model)
                    && ProtocolRules.IsPathLengthCorrectionAllowed(Model.Id);
            }
        }

        public void OnPlateTemplateUpdated()
        {
            UpdatePathLengthCorrectionAvailability();
        }

        protected override void OnProtocolStepSet()
        {
            OnPropertyChanged(() => IsPathLengthCorrectionUsed);
            OnPropertyChanged(() => IsPathLengthCorrectionSelectable);
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            OnPropertyChanged(() => IsPathLengthCorrectionSelectable);
        }

        private void UpdatePathLengthCorrectionAvailability()
        {
            // A plate change can make correction unavailable; the option is switched off first, so
            // the model never keeps a setting the user cannot see.
            if (IsPathLengthCorrectionUsed && !IsPathLengthCorrectionSelectable)
            {
                IsPathLengthCorrectionUsed = false;
            }
            OnPropertyChanged(() => IsPathLengthCorrectionSelectable);
        }
    }
}
