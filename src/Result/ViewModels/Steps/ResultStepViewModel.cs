/*
 * Builds view models for removable result steps. The generic class marks each step removable,
 * gives it an editable-name view model bound to itself, and sets IsEnabled from the result root
 * whenever the parent changes. ResultStepDefaultViewModel fixes the type argument to ResultStep
 * and adds nothing. UpdateParameters is an empty virtual hook.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.UserControls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
  public class ResultStepViewModel<T> : ResultEntityViewModel<T>, IResultStepViewModel
                                        where T : ResultStep
  {
    /// <summary>
    /// Takes a ResultStep rather than T; the Step property reads the model back through a cast.
    /// </summary>
    public ResultStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<System.Collections.Generic.List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
      : base( step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty )
    {
      IsRemovable = true;
      EditableName = new EditableNameViewModel((INamedSelectableItem)this);

      // Removed again in Dispose so the handler does not outlive the view model.
      ParentChanged += OnParentChanged;
    }

    public Step Step
    {
      get
      {
        return (Step)Model;
      }
    }
    public IEditableTextViewModel EditableName { get; set; }

    public virtual void UpdateParameters(Session session)
    { }

    protected override void Dispose(bool disposing)
    {
      if( !_disposed )
      {
        if( disposing )
        {
          ParentChanged -= OnParentChanged;
          // The name editor is disposed only if it implements IDisposable.
          if( EditableName != null && EditableName is IDisposable )
            ( (IDisposable)EditableName ).Dispose();
        }
      }

      base.Dispose( disposing );
    }

    private void OnParentChanged(object sender, EventArgs e)
    {
      var rootViewModel = ResultRootViewModel;
      // With no result root the step is disabled; otherwise it copies the root's IsEnabled.
      IsEnabled = (rootViewModel != null && rootViewModel.IsEnabled);
    }
  }

  public class ResultStepDefaultViewModel : ResultStepViewModel<ResultStep>
  {
    public ResultStepDefaultViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<System.Collections.Generic.List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
      : base( step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty )
    {
    }
  }
}
