/*
 * Wraps a measurement step for the protocol editor, giving subclasses the model as a
 * MeasurementStep and keeping its measurement group size in step with the plate when the rules
 * allow that size to be selected.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;


namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels
{
    public class MeasurementStepViewModel<T> : ProtocolStepViewModel<T>,
        IMeasurementStepViewModel
        where T : MeasurementStep
    {
        public MeasurementStepViewModel(ProtocolStep step, Guid viewId) : base(step, viewId)
        {
        }

        protected MeasurementStep MeasurementStep
        {
            // A direct cast, so it throws if ModelOrDummy holds something that is not a
            // MeasurementStep.
            get { return (MeasurementStep)ModelOrDummy; }
        }

        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);
            if (ProtocolRules.CapabilityKnowledge.IsMeasurementGroupSizeSelectable)
            {
                // For example, a template whose GetWellCount returns 96 sets MeasureGroupSize to
                // 96.
                MeasurementStep.MeasureGroupSize = plateTemplate.GetWellCount();
            }
        }


    }
}
