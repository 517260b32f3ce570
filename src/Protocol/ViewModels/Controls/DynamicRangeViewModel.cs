/*
 * Exposes the dynamic range of a measurement step to the view. The value is read from and written
 * to the matching step property, with change notification and a model-changed signal on each
 * write. The choices offered are every value of DynamicRangeType.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <inheritdoc cref="IDynamicRangeViewModel"/>
    internal class DynamicRangeViewModel<T> : ProtocolStepControlViewModel<T>, IDynamicRangeViewModel where T : MeasurementStep
    {
        public DynamicRangeViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(DynamicRange), nameof(DynamicRange));
        }

        /// <summary>
        /// Builds a new list from every enum value on each read, so adding an enum member adds a
        /// choice.
        /// </summary>
        public List<DynamicRangeItem> DynamicRangeItems => System.Enum.GetValues(typeof(DynamicRangeType)).Cast<DynamicRangeType>().ToList().ToDynamicRangeItems();

        public DynamicRangeType DynamicRange
        {
            get { return GetCorrespondingMeasurementStepProperty<DynamicRangeType>(); }
            set
            {
                // The step is updated first; the property notification and the model-changed
                // signal follow on every set, even when the value is the same.
                SetCorrespondingMeasurementStepProperty(value);
                OnPropertyChanged(nameof(DynamicRange));
                OnModelChanged();
            }
        }

        protected override void OnProtocolStepSet()
        {
            OnPropertyChanged(() => DynamicRange);
        }
    }
}
