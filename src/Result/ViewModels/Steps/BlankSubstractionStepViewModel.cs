/*
 * Binds a blank subtraction step to the shared result step view model. Display, editing,
 * validation and disposal all come from the generic base typed on BlankSubtractionStep, and this
 * class adds no properties, commands or event handling of its own.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// Class <see cref="BlankSubstractionStepViewModel"/> is able to display <see cref="BlankSubtractionStep"/> and allows user to modify params
    /// </summary>
    public class BlankSubstractionStepViewModel : ResultStepViewModel<BlankSubtractionStep>
    {
        /// <summary>
        /// Every argument is passed to the base unchanged and in the same order, so this
        /// constructor takes the same parameters as the other step view models.
        /// </summary>
        public BlankSubstractionStepViewModel(ResultStep step
                                            , PlateTemplate plateTemplate
                                            , Guid viewId
                                            , Action<List<Guid>, bool> resultDisableAction
                                            , Action<bool> updateSessionXmlDataAction
                                            , IAuthorization authorization
                                            , Action setSessionDirty) 
                                            : base(step, plateTemplate, viewId, resultDisableAction,  updateSessionXmlDataAction, authorization, setSessionDirty)
        {
        }
    }
}
