using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Extensions;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    ///     Base view model for all Dispense results
    /// </summary>
    public class DispenseResultViewModel : ProtocolStepResultViewModel<ProtocolStep>
    {
        /// <summary>
        ///     Create view model for a dispense result
        /// </summary>
        /// <param name="step">Step</param>
        /// <param name="plateTemplate">Step's WellScheme</param>
        /// <param name="viewId">ID of this view, assigned by ViewManager</param>
        /// <param name="resultDisableAction">Action to execute when a result has to be disabled via context menu</param>
        /// <param name="updateSessionXmlDataAction">Action to execute to update import data</param>
        /// <param name="authorization">Authorization utility.</param>
        /// <param name="setSessionDirty">Sets the Session dirty on changing wells in results.</param>
        public DispenseResultViewModel(
            ProtocolStep step,
            PlateTemplate plateTemplate,
            Guid viewId,
            Action<List<Guid>, bool> resultDisableAction,
            Action<bool> updateSessionXmlDataAction,
            IAuthorization authorization,
            Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            // The dispense result is shown only in the custom view, so the user cannot switch view
            // modes.
            IsViewModeSelectable = false;
            ViewMode = ResultViewMode.CustomView;
            // The result grid is made visible explicitly because the fixed custom view is the only
            // view shown.
            ResultGrid.IsViewVisible = true;
        }
    }
}
