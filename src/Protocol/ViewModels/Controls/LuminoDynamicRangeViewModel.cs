/*
 * Lets the user choose the dynamic range of a luminometric measurement step. The choices are every
 * value of the range enum, the selection is stored on the model, and whether it can be changed
 * comes from the reader's capability knowledge in the protocol rules.
 */
using System;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public class LuminoDynamicRangeViewModel : ProtocolStepControlViewModel<LuminometricMeasurementStep>
    {
        #region Constructor
        public LuminoDynamicRangeViewModel(ProtocolStepViewModel<LuminometricMeasurementStep> stepViewModel)
            : base(stepViewModel)
        {
            ValidationManager.PropertyMapper.AddPropertyMapping("DynamicRange", "DynamicRange");
        }
        #endregion Constructor

        #region Properties

        public System.Collections.Generic.List<UI.SessionModule.ViewModels.LuminoDynamicRangeItem> DynamicRangeItems
        {
            get { 
                // Builds a new list on each read from all enum values, in the order Enum.GetValues
                // returns them, converted to display items.
                return ((System.Collections.Generic.IList<LuminometricDynamicRangeType>)Enum.GetValues(typeof(LuminometricDynamicRangeType)).Cast<LuminometricDynamicRangeType>().ToList()).ToDynamicRangeItems();  
            }
        }

        public LuminometricDynamicRangeType  DynamicRange
        {
            get { return ModelOrDummy.LuminoModuleDynamicRange; }
            
            set
            {
                ModelOrDummy.LuminoModuleDynamicRange = value;

                OnPropertyChanged(() => DynamicRange);
                OnModelChanged();
            }
        }

        public bool IsDynamicRangeAdjustable
        {
            get 
            {
                // Reports not adjustable until both rules and a model are present, even though
                // only the rules are read.
                if (ProtocolRules == null || Model == null)
                    return false;
               
                return ProtocolRules.CapabilityKnowledge.IsDynamicRangeAdjustable;
            }            
        }

        #endregion Properties

        #region Overrides

        /// <summary>
        /// A new step changes both the stored range and whether it is editable, so both are
        /// announced.
        /// </summary>
        protected override void OnProtocolStepSet()
        {
            OnPropertyChanged(() => DynamicRange);
            OnPropertyChanged(() => IsDynamicRangeAdjustable);
        }

        #endregion Overrides
    }
}
