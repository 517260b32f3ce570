namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;


    /// <summary>
    /// Average SD CV step view model 
    /// </summary>
    public class AverageSDCVStepViewModel : ResultStepViewModel<AverageSDCVStep>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AverageSDCVStepViewModel" /> class.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <param name="resultDisableAction">The result disable action.</param>
        /// <param name="updateSessionXmlDataAction">Action to call to update session xml in database.</param>
        /// <param name="authorization">The authorization.</param>
        /// <param name="setSessionDirty">The set session dirty.</param>
        public AverageSDCVStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, 
                                        Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(
                step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
        }
    }
}
