/*
 * Hosts session documents as tabs in a Prism/MEF shell. It listens for open-session requests,
 * loads the session from its file when none is supplied, works out a tab title and icon, and
 * publishes an activation event carrying the session, view id and execute flag. The shell calls
 * back through the actions registered in Initialize to build a view (GetView), preload, or close a
 * view (CloseView). GetView records each view model and the facades it owns in _sessionFacades,
 * which IsAlreadyOpen and CanClose read and CloseView empties, disposing those facades; rename and
 * activation requests from view models are turned back into shell events.
 */
namespace Brimerel.MIP.UI.SessionModule
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Practices.Prism.MefExtensions.Modularity;
    using DevExpress.Xpf.Core;

    using Microsoft.Practices.Prism.Events;

    using App.WpfUI.Common;
    using App.WpfUI.Common.Events;
    using App.WpfUI.Common.ViewModels;

    using AutoMapper;

    using Platform.Domain;

    using Reader.Domain;
    using System.IO;

    using Brimerel.MIP.UI.SessionModule.Commands;
    using Brimerel.MIP.UI.SessionModule.Layout;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using Brimerel.MIP.UI.SessionModule.Views;

    #endregion Using

    /// <summary>
    /// Exported under its own type so the Prism MEF module catalog can find it and build it through
    /// the importing constructor.
    /// </summary>
    [ModuleExport(typeof(SessionModule))]
    public class SessionModule : ModuleBase
    {
        #region Fields, Constants

        /// <summary>
        /// Passed to the base constructor with the name "Session" as the module identifier.
        /// </summary>
        private const string MODULE_ID = "c109b052-f9e4-4cd0-87d4-0df2b5603c74";

        /// <summary>
        /// Tab icons picked by GetIconSource from two flags, executing-or-executed and signed;
        /// NORMAL_ICON is also the module's own image.
        /// </summary>
        private const string NORMAL_ICON = "/App.WpfUI.Common;component/Resources/Icons/16x16/Session_16.png";
        private const string EXECUTED_ICON = "/App.WpfUI.Common;component/Resources/Icons/16x16/Run_16.png";
        private const string SIGNED_NORMAL_ICON = "/App.WpfUI.Common;component/Resources/Icons/16x16/History_16.png";
        private const string SIGNED_EXECUTED_ICON = "/App.WpfUI.Common;component/Resources/Icons/16x16/SignedRun_16.png";

        /// <summary>
        /// Creates the per-product facades in GetView and disposes them in CloseView.
        /// </summary>
        private IFacadeFactory _facadeFactory;
        /// <summary>
        /// One entry per open view, holding the session and execution facades created for it.
        /// SessionInfo does not override equality, so keys compare by reference, and lookups go
        /// through ViewId with LINQ instead of by key.
        /// </summary>
        private Dictionary<SessionInfo, List<IFacade>> _sessionFacades = new Dictionary<SessionInfo, List<IFacade>>();
        /// <summary>
        /// View ids checked by CloseView under a lock; CloseView returns false for any id found
        /// here.
        /// </summary>
        private List<Guid> _closing = new List<Guid>();
        #endregion Fields, Constants


        #region Constructor

        /// <summary>
        /// MEF calls this constructor and supplies all five dependencies.
        /// </summary>
        [ImportingConstructor]
        public SessionModule(
            IEventAggregator eventAggregator, 
            IFacadeFactory facadeFactory,
            ILog log,
            ApplicationVersion applicationVersion,
            IAuthorization authorization) : base("Session", MODULE_ID, eventAggregator, log, applicationVersion, authorization)
        {
            this._facadeFactory = facadeFactory;
        }
        
        #endregion Constructor


        #region Public methods

        public override void Initialize()
        {
            // When the payload carries no Session object, the file path is checked against open
            // views and then loaded; the session, or its absence, then drives the view id, icon
            // and tab description.
            this.EventAggregator.GetEvent<OpenSessionView>().Subscribe(
                (payload) =>
                {
                    var session = payload.Session;

                    // Only open the file if session is null
                    if (session == null)
                    {
                        // Check if the session is already opened
                        if (this.IsAlreadyOpen(payload.SessionFileFullPath))
                        {
                            // The file is already shown in a tab, so the user gets an information
                            // pop-up and nothing is activated, which keeps one file from being
                            // opened twice.
                            SendMessagePayload sendMessagePayload = new SendMessagePayload
                            {
                                Message = string.Format(Resources.SessionModule.SessionFileAlreadyOpen, payload.SessionFileFullPath),
                                SendMessageType = SendMessagePayload.MessageType.Information,
                                IsPopUp = true,
                            };

                            this.EventAggregator.GetEvent<SendMessage>().Publish(sendMessagePayload);

                            return;
                        }

    
                        // The loaded session may be null; the code below copes with that and
                        // GetView later shows the invalid-data view for it.
                        session = SessionExtensionMethods.GetSession(
                            payload.SessionFileFullPath,
                            true,
                            true,
                            true,
                            true);
                    }

                    // With no session the view id is Guid.Empty, and the icon falls back to the
                    // flags carried by the payload.
                    Guid viewId = session != null ? session.Id : Guid.Empty;
                    string iconSource = session != null ? this.GetIconSource(session) : this.GetIconSource(payload.IsExecutingOrExecuted, payload.IsSigned);
                    string description = string.Empty;
                    if (!string.IsNullOrWhiteSpace(payload.SessionFileFullPath))
                    {
                        // set flag to have the file appear modified if it is DCE and is operated
                        if(ApplicationVersion == ApplicationVersion.Core &&
                            session != null &&
                            session.State.HasFlag(SessionState.Executed) &&
                            !session.HasAuditTrails())
                        {
                            if(!session.GetReadOnlyFlag())
                            {
                                // The audit entry is stamped with the user who is currently logged
                                // in.
                                var newEntry = SessionTracker.CreateCommentEntry(
                                   session,
                                   this.Authorization.GetCurrentUser(),
                                   Resources.SessionModule.REFileOpened);
                                session.AddAuditTrailSession(newEntry);
                                session.IsDirty = true;

                                // include flag to show that the file has been modified
                                description = Path.GetFileName(payload.SessionFileFullPath) + "*";
                            }
                        }
                        else
                        {
                            description = Path.GetFileName(payload.SessionFileFullPath);
                        }
                    }
                    else if (session != null && !session.GetReadOnlyFlag())
                    {
                        // If session created but not saved yet, 
                        // add '*' to its tab description to identify it as 'unsaved new file'
                        description = ((session.State & SessionState.Executed) == SessionState.Executed) ? session.Name : session.Name + "*";
                    }

                    // Read-only overrides every earlier description: for a file named Plate1 the
                    // tab reads "Plate1 [Read-Only]", and an unsaved session uses its name
                    // instead.
                    if (session != null && session.GetReadOnlyFlag())
                    {
                        if (string.IsNullOrWhiteSpace(payload.SessionFileFullPath))
                        {
                            description = session.Name + " [Read-Only]";
                        }
                        else
                        {
                            description = Path.GetFileName(payload.SessionFileFullPath) + " [Read-Only]";
                        }
                    }

                    // Parameters are in the same order as the arguments of the view action
                    // registered below: session, view id, execute flag.
                    var parameters = new ModuleActionParameters
                    {
                        ModuleId = this.ModuleId,
                        ViewId = viewId,
                        Description = description,
                        Info = session.GetLoadedPath(),
                        ImageSrc = iconSource,
                        Parameters = new object[] { session, viewId, payload.ExecuteImmediately }
                    };

                    this.EventAggregator.GetEvent<ActivateModule>().Publish(parameters);
                });

            // Three callbacks for the shell: build a view from the activation parameters, preload,
            // and close a view by id.
            Func<Session, Guid, bool, UserControl> viewAction = (session, viewId, execute) => this.GetView(session, viewId, execute);
            this.ModuleInfo.SetAction(viewAction);

            Func<IEnumerable<UserControl>> loadAction = () => this.DoPreload();
            this.ModuleInfo.SetPreLoadAction(loadAction);

            Func<Guid, bool> closeAction = (guid) => this.CloseView(guid);
            this.ModuleInfo.SetCloseAction(closeAction);

            this.ModuleInfo.ImageSource = NORMAL_ICON;

            this.EventAggregator.GetEvent<OpenModalDialogEvent>().Subscribe(this.OpenModalDialog);

            // The base initialisation runs only after the actions and subscriptions are in place.
            base.Initialize();
        }

        #endregion Public methods


        #region ModuleBase implementation

        /// <summary>
        /// Builds the tab content for one session. closeViewAction lets the view model close its
        /// own tab by clearing the ribbon and publishing CloseModule for this view id.
        /// </summary>
        public UserControl GetView(Session session, Guid viewId, bool executeImmediately)
        {
            Action closeViewAction = () =>
            {
                // An empty category list clears the ribbon before the close request goes out.
                this.EventAggregator.GetEvent<SetToRibbon>().Publish(new List<CategoryModel>());

                var closeModuleModel = new ModuleActionParameters
                {
                    ModuleId = this.ModuleId,
                    ViewId = viewId,
                    Parameters = new object[] { viewId }
                };

                this.EventAggregator.GetEvent<CloseModule>().Publish(closeModuleModel);
            };

            if (session == null)
            {
                return new UserControls.InvalidData(new InvalidDataViewModel(viewId, closeViewAction));
            }
            
            // A session missing its instrument, instrument type, protocol or default plate
            // template also gets the invalid-data view, which comes with no facades and no
            // _sessionFacades entry.
            if (session.Instrument == null || session.Instrument.InstrumentType == null || session.Protocol == null || session.PlateLayout.DefaultPlateTemplate == null)
            {
                return new UserControls.InvalidData(new InvalidDataViewModel(viewId, closeViewAction));
            }

            // The product comes from the instrument type and selects which session and execution
            // facade implementations the factory returns.
            var product = InstrumentIdentification.GetProduct(session.Instrument.InstrumentType);

            var sessionFacade = this._facadeFactory.GetSessionFacade(product);
            var executionFacade = this._facadeFactory.GetExecutionFacade(product);
            var sessionBrowserFacade = this._facadeFactory.GetSessionBrowserFacade();
            var settingsFacade = this._facadeFactory.GetSettingsFacade("");
            var instrumentFacade = this._facadeFactory.GetInstrumentFacade();

            // Ties the session facade to this session and records it in the recent-session list
            // before the view model is built.
            sessionFacade.AttachedSessionId = session.Id;
            sessionFacade.UpdateRecentSession(session);
            var vm = new SessionViewModel(
                session, 
                sessionFacade, 
                instrumentFacade, 
                executionFacade, 
                this._facadeFactory.GetLoginFacade(),
                settingsFacade,
                sessionBrowserFacade,
                closeViewAction, 
                this.EventAggregator, 
                viewId,
                this.ApplicationVersion,
                this.Log,
                this.Authorization,
                executeImmediately);

            // CloseView later removes the RenameRequest handler.
            vm.RenameRequest += this.RenameRequest;
            vm.RequestViewActivation += this.RequestViewActivation;

            // Only the session and execution facades are recorded, so only they are disposed when
            // the view closes.
            this._sessionFacades.Add(new SessionInfo { ViewId = viewId, SessionId = session.Id, ViewModel = vm }, new List<IFacade> { sessionFacade, executionFacade });

            return new SessionView(vm);
        }

        /// <summary>
        /// Creates the plate-layout mappings once when the module preloads; it returns no views.
        /// </summary>
        public IEnumerable<UserControl> DoPreload()
        {
            ModelMapper.CreatePlateLayoutMappings();

            return new List<UserControl>();
        }

        #endregion ModuleBase implementation


        #region Closing

        /// <summary>
        /// Refuses to close while any session is executing, after bringing that session's tab
        /// forward and telling the user. Otherwise, if any view model reports changes, the user
        /// must confirm losing them.
        /// </summary>
        public override bool CanClose()
        {
            // Can't close
            foreach (var vm in this._sessionFacades.Keys.Select(k => k.ViewModel as SessionViewModel))
            {
                if (vm.IsExecuting)
                {
                    this.RequestViewActivation(this, vm);

                    DXMessageBox.Show(Resources.SessionModule.ClosingExecuting, Resources.SessionModule.ClosingExecutingTitle, MessageBoxButton.OK);
                    return false;
                }
            }

            // Can close but will lose something
            var someUnsaved = this._sessionFacades.Keys.Select(k => k.ViewModel as SessionViewModel).Any(x => x.IsChanged());
            var someOpened = false;
            if (someUnsaved || (someOpened && someUnsaved))
            {
                // Cancel is the default button, so dismissing the warning keeps the application
                // open.
                if (DXMessageBox.Show(Resources.SessionModule.ClosingUnsavedData, Resources.SessionModule.ClosingUnsavedDataTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }
            
            return true;
        }

        #endregion Closing


        #region Private methods

        /// <summary>
        /// Blank paths never match. Two paths that differ only in letter case count as the same
        /// file, because the comparison ignores case.
        /// </summary>
        private bool IsAlreadyOpen(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return false;
            }

            foreach (var vm in this._sessionFacades.Keys.Select(k => k.ViewModel as SessionViewModel))
            {
                if (vm.Session != null)
                {
                    var loadedPath = vm.Session.GetLoadedPath();
                    if (!string.IsNullOrWhiteSpace(loadedPath) && fullPath.Equals(loadedPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Re-publishes a view's tab title, adding "*" when the view model reports changed data,
        /// along with its icon and loaded path; no view parameters are needed for a rename.
        /// </summary>
        private void RenameRequest(object sender, RenameRequestEventArgas args)
        {
            var vm = args.VM;
            var session = vm.Session;
            var iconSource = this.GetIconSource(session);
           
            var parameters = new ModuleActionParameters
            {
                ModuleId = this.ModuleId,
                ViewId = vm.ViewId,
                Description = args.HasChangedData ? vm.Session.Name + "*" : vm.Session.Name,
                Info = vm.Session.GetLoadedPath(),
                ImageSrc = iconSource,
                Parameters = null
            };


            this.EventAggregator.GetEvent<RenameView>().Publish(parameters);
        }

        /// <summary>
        /// Uses session.Id as the view id, the same id the open path gives a loaded session. The
        /// execute flag is false, so bringing a tab forward never starts a run.
        /// </summary>
        private void RequestViewActivation(object sender, SessionViewModel e)
        {
            var session = e.Session;
            var iconSource = this.GetIconSource(session);

            var parameters = new ModuleActionParameters
            {
                ModuleId = this.ModuleId,
                ViewId = session.Id,
                Description = session.Name,
                Info = session.GetLoadedPath(),
                ImageSrc = iconSource,
                Parameters = new object[] { session, session.Id, false }
            };

            this.EventAggregator.GetEvent<ActivateModule>().Publish(parameters);
        }
        
        private void OpenModalDialog(DialogEventParamater param)
        {
            if (param != null)
            {
                var moduleParam = param.ModuleType == typeof(SessionModule);
            }
        }

        /// <summary>
        /// Returns false while the id is in _closing, and true for ids this module never tracked,
        /// such as invalid-data views. Otherwise the view model and its recorded facades are
        /// disposed and the entry is removed.
        /// </summary>
        private bool CloseView(Guid viewId)
        {
            lock (_closing)
            {
                if (this._closing.Contains(viewId))
                {
                    return false;
                }
            }

            if (!this._sessionFacades.Any(s => s.Key.ViewId == viewId))
            {
                return true;
            }
            
            var pair = this._sessionFacades.First(s => s.Key.ViewId == viewId);
            var facades = pair.Value;
            var vm = pair.Key.ViewModel as SessionViewModel;

            // After this, rename requests from the view model no longer reach this module.
            vm.RenameRequest -= this.RenameRequest;
            vm.Dispose();

            this._sessionFacades.Remove(pair.Key);
            // The facades are handed back to the factory for disposal only after the entry is out
            // of the dictionary.
            facades.ForEach(f => this._facadeFactory.DisposeFacade(f));

            lock (this._closing)
            { 
                this._closing.Remove(viewId);
            }
            return true;
        }

        /// <summary>
        /// A session counts as signed if either the loaded-signature or the executed-signature
        /// state flag is set.
        /// </summary>
        private string GetIconSource(Session session)
        {
            return this.GetIconSource(session.IsExecutingOrExecuted, session.State.HasFlag(SessionState.LoadedSignature) || session.State.HasFlag(SessionState.ExecutedSignature));
        }

        /// <summary>
        /// Example: executed and signed gives SIGNED_EXECUTED_ICON, executed but unsigned gives
        /// EXECUTED_ICON, and neither gives NORMAL_ICON.
        /// </summary>
        private string GetIconSource(bool isExecutingOrExecuted, bool isSigned)
        {
            var iconSource = string.Empty;
            if (isExecutingOrExecuted)
            {
                iconSource = isSigned ? SIGNED_EXECUTED_ICON : EXECUTED_ICON;
            }
            else
            {
                iconSource = isSigned ? SIGNED_NORMAL_ICON : NORMAL_ICON;
            }

            return iconSource;
        }

        #endregion Private methods


        /// <summary>
        /// Key of _sessionFacades, linking a shell view id to the session id and the view model
        /// shown in that view.
        /// </summary>
        private class SessionInfo
        {
            public Guid ViewId { get; set; }

            public Guid SessionId { get; set; }

            public ViewModelBase ViewModel { get; set; }
        }
    }
}
