/*
 * A tree root view model that wraps the current Session and exposes its Description for editing.
 * The constructor subscribes to the session facade's TemporarySessionUpdated event, and Dispose
 * unsubscribes from it. Each time a new session arrives, it replaces Model. Edits to Description
 * are written into the Session and reported to the facade through DirtyCheck.
 */
using System;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

using Microsoft.Practices.Prism.Events;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
  public class SessionRootViewModel : BaseTreeViewModel 
  { 
    #region Constructor & Destructor       
    /// <summary>
    /// Passes Guid.Empty as the view id and leaves Model and the facade unset.
    /// </summary>
    public SessionRootViewModel()
      :base(Guid.Empty)
    {        
    }

    public SessionRootViewModel(Session session, ISessionFacade sessionFacade, IEventAggregator eventAggregator, Guid viewId)
      :base(viewId)         
    {
      // Starts in the busy state.
      IsBusy = true;

      Model = session;
      _sessionFacade = sessionFacade;

      // The subscription keeps the facade referencing this object until Dispose removes it.
      _sessionFacade.TemporarySessionUpdated += SessionFacade_TemporarySessionUpdated;
    }

    #endregion

    #region Fields

    private Session _model;
    private ISessionFacade _sessionFacade;
    #endregion
    
    #region Properties
    public Session Model
    {
      get
      {
        return _model;
      }
      // Also notifies Name and Description, so bindings reread them from the replaced session.
      set
      {
        _model = value;
        OnPropertyChanged(nameof(Model));
        OnPropertyChanged(() => Name);
        OnPropertyChanged(() => Description);
      }
    }

    public string Description
    {
      get
      {
        return Model.Description;
      }
      set
      {
        Model.Description = value;
        OnPropertyChanged(nameof(Description));
        // DirtyCheck runs after the value is stored in Model, so the facade sees the edited
        // description.
        _sessionFacade.DirtyCheck();
      }
    }

    #endregion

    #region Public Methods

    public override void ActivateViewModel()
    {
      base.ActivateViewModel();
    }
    #endregion

    #region Implementation of IDispose
    /// <summary>
    /// Implements the Dispose method.
    /// </summary>
    /// <param name="disposing">Defines if the resources shall be disposed as well</param>
    protected override void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          _sessionFacade.TemporarySessionUpdated -= SessionFacade_TemporarySessionUpdated;
        }
      }

      //Dispose the base.
      base.Dispose(disposing);
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// The updated Session replaces Model outright, and the setter refreshes the Model, Name and
    /// Description bindings.
    /// </summary>
    private void SessionFacade_TemporarySessionUpdated(object sender, Session e)
    {
      Model = e;
    }

    #endregion Event Handlers
  }
}
