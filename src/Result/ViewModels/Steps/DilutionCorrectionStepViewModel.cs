/*
 * Binds a dilution correction step to the results view, adding nothing to the shared
 * ResultStepViewModel behaviour.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;
    using MIP.Reader.ResultDataStructures;
    using Platform.Domain;
    using Reader.Domain;

    /// <summary>
    /// View model for Dilution correction steps in the results library.
    /// </summary>
    public class DilutionCorrectionStepViewModel : ResultStepViewModel<DilutionCorrectionStep>
    {
        /// <summary>
        /// Passes every argument unchanged to the base constructor, which does all of the setup.
        /// </summary>
        public DilutionCorrectionStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
        }
    }
}
