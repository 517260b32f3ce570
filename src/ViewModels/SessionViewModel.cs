using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.Security;
using Brimerel.MIP.Reader.Domain;
using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Login;
using Brimerel.MIP.UI.App.WpfUI.Common.Reporting.Views;
using Brimerel.MIP.UI.App.WpfUI.Common.Resources;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Commands;
using Brimerel.MIP.UI.SessionModule.Events;
using Brimerel.MIP.UI.SessionModule.General;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Protocol;
using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.Result;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.Summary;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Brimerel.MIP.UI.SessionModule.ViewModels.Summary;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>
    /// Besides being the tab's view model, the class is the drop target and drag source for
    /// reordering protocol steps in the tree, and it is passed as the ISessionExecutor and owner to
    /// the tree managers, the commands and the instrument model. Those objects call back into its
    /// Can* and Update* members.
    /// </summary>
    public class SessionViewModel : ViewModelBase, ISessionViewModel, ISessionExecutor, IDropTarget, IDragSource
    {
        #region Events

        /// <summary>
        /// Raised from CheckIsDirty, Facade_SessionUpdated, UpdateUIAfterExecution and
        /// ImpersonatedSign. HasChangedData carries the session's IsDirty value only from
        /// CheckIsDirty and signing; the other two callers leave it at its default.
        /// </summary>
        public event EventHandler<RenameRequestEventArgas> RenameRequest;
        /// <summary>
        /// Raised by RequestViewActivationIfNotActive before a dialog opens while this tab is not
        /// selected, with this instance as both sender and payload.
        /// </summary>
        public event EventHandler<SessionViewModel> RequestViewActivation;

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Top-level tree roots in display order: session root, plate layout, protocol, results,
        /// summary, plus history when _isDdeVersion is set. Initialize builds the collection once.
        /// </summary>
        public ObservableCollection<IBaseTreeViewModel> Items { get; set; }
        /// <summary>
        /// Flattened copy of every node under Items. OnNodeAdded and OnNodeRemoved keep it in step
        /// with the trees, and Dispose disposes every entry in it.
        /// </summary>
        public ObservableCollection<IBaseTreeViewModel> FlatTreeList { get; set; }

        public Session Session => _session;

        public string Description
        {
            get => Get<string>();
            set => Set(value);
        }

        public bool IsTreeEnabled
        {
            get => Get<bool>();
            set => Set(value);
        }

        /// <summary>
        /// The wait text is set only when the flag turns on. Turning it off hides the shared
        /// indicator whatever text it holds, so another busy state that is still running loses its
        /// indicator as well.
        /// </summary>
        public bool IsPreChecking
        {
            get => Get<bool>();
            set
            {
                if (value)
                {
                    WaitIndicatorText = AppWpf_UI_Common.SessionPreExecuteCheck;
                }
                IsWaitIndicatorVisible = value;

                Set(value);
            }
        }

        /// <summary>
        /// Saving and report generation share one wait indicator, so starting a save clears
        /// IsGeneratingReport first. Commands are re-evaluated afterwards because CanSaveCheck
        /// reads IsSaving.
        /// </summary>
        public bool IsSaving
        {
            get => Get<bool>();
            set
            {
                if (value)
                {
                    WaitIndicatorText = AppWpf_UI_Common.Saving;
                }

                if (value && IsGeneratingReport)
                {
                    IsGeneratingReport = false;
                }
                IsWaitIndicatorVisible = value;

                Set(value);
                OnUpdateModelCommands();
            }
        }

        /// <summary>
        /// On start it raises ExecutionProgressVm so the bound progress circle refreshes.
        /// ReEvaluateCanExecute(!value) calls ResultTreeManager.ExecutionStart when a run starts
        /// and ProtocolUpdated when it stops. The shake countdown is stopped on every change.
        /// </summary>
        public bool IsExecuting
        {
            get => Get<bool>();
            private set
            {
                if (value)
                {
                    OnPropertyChanged(() => ExecutionProgressVm);
                }

                Set(value);
                ReEvaluateCanExecute(!value);
                StopShakeTimer();

                OnUpdateModelCommands();
            }
        }

        /// <summary>
        /// Mirrors IsSaving: starting a report clears IsSaving, and the indicator's visibility
        /// change is raised explicitly as well.
        /// </summary>
        public bool IsGeneratingReport
        {
            get => Get<bool>();
            set
            {
                if (value)
                {
                    WaitIndicatorText = AppWpf_UI_Common.GeneratingReport;
                }

                if (value && IsSaving)
                {
                    IsSaving = false;
                }
                IsWaitIndicatorVisible = value;
                OnPropertyChanged(() => IsWaitIndicatorVisible);

                Set(value);
                OnUpdateModelCommands();
            }
        }

        public ExecutionProgressCircleViewModel ExecutionProgressVm
        {
            get => Get<ExecutionProgressCircleViewModel>();
            set => Set(value);
        }

        public IBaseTreeViewModel SelectedItem
        {
            get => Get<IBaseTreeViewModel>();
            set => Set(value);
        }

        public ILayoutManager LayoutManager
        {
            get => _layoutManager;
            set => _layoutManager = value;
        }

        public InstrumentViewModel InstrumentModel
        {
            get => Get<InstrumentViewModel>();
            set => Set(value);
        }

        public string BelowText
        {
            get => Get<string>();
            private set =>
                Set(value);
        }

        /// <summary>
        /// All three managers are created by CreateTreeManagers in the constructor, before
        /// Initialize, which needs them to build the trees.
        /// </summary>
        public ProtocolTreeManager ProtocolTreeManager { get; private set; }
        public SummaryTreeManager SummaryTreeManager { get; private set; }

        /// <summary>
        /// Each dialog property below follows the same pattern: assigning a new dialog view model
        /// disposes the one it replaces, so only the latest instance stays alive and bound.
        /// </summary>
        public AddCommentViewModel AddCommentViewModel
        {
            get => _addCommentViewModel;
            private set
            {
                if (_addCommentViewModel != null)
                {
                    _addCommentViewModel.Dispose();
                }

                _addCommentViewModel = value;
                OnPropertyChanged(() => AddCommentViewModel);
            }
        }

        public PreExecutionPromptViewModel PreExecutionPromptViewModel
        {
            get => _preExecutionPromptViewModel;
            private set
            {
                if (_preExecutionPromptViewModel != null)
                {
                    _preExecutionPromptViewModel.Dispose();
                }

                _preExecutionPromptViewModel = value;
                OnPropertyChanged("PreExecutionPromptViewModel");
            }
        }

        public SimpleChildWindowViewModel FirstSaveSessionRequiredViewModel
        {
            get 
                => _firstSaveSessionRequiredViewModel;
            private set
            {
                if (_firstSaveSessionRequiredViewModel != null)
                {
                    _firstSaveSessionRequiredViewModel.Dispose();
                }

                _firstSaveSessionRequiredViewModel = value;
                OnPropertyChanged(() => FirstSaveSessionRequiredViewModel);
            }
        }

        
         public SimpleChildWindowViewModel ConfirmAbortViewModel
        {
            get => _confirmAbortViewModel;
            private set
            {
                if (_confirmAbortViewModel != null)
                {
                    _confirmAbortViewModel.Dispose();
                }

                _confirmAbortViewModel = value;
                OnPropertyChanged(() => ConfirmAbortViewModel);
            }
        }
         
         public SimpleChildWindowViewModel UserActionRequiredViewModel
        {
            get => _userActionRequiredViewModel;
            private set
            {
                if (_userActionRequiredViewModel != null)
                {
                    _userActionRequiredViewModel.Dispose();
                }

                _userActionRequiredViewModel = value;
                OnPropertyChanged(() => UserActionRequiredViewModel);
            }
        }

        public SignSessionViewModel SignSessionViewModel
        {
            get => _signSessionViewModel;
            private set
            {
                if (_signSessionViewModel != null)
                {
                    _signSessionViewModel.Dispose();
                }

                _signSessionViewModel = value;
                OnPropertyChanged(() => SignSessionViewModel);
            }
        }

        public ResultTreeManager ResultTreeManager { get; private set; }

        public SessionTreeCommands TreeCommands { get; private set; }

        public SessionPanelCommands PanelCommands { get; private set; }

        /// <summary>
        /// Exports the summary as a PDF through SummaryTreeManager.SaveAs.
        /// </summary>
        public RelayCommand SaveAsCmd { get; private set; }
        /// <summary>
        /// Set to true by SaveExport just before it opens a ReportPreview for an area definition or
        /// instrument report. No other code shown here writes it.
        /// </summary>
        public bool HideSaveAsBtn { get; private set; }

        #endregion properties

        #region Wait Indicator Bindable Properties

        /// <summary>
        /// Written by IsPreChecking, IsSaving and IsGeneratingReport whenever one of them turns on.
        /// </summary>
        public string WaitIndicatorText
        {
            get => Get<string>();
            set => Set(value);
        }

        public bool IsWaitIndicatorVisible
        {
            get => Get<bool>();
            set => Set(value);
        }

        #endregion Wait Indicator Bindable Properties

        #region private Properties

        private readonly Action _close;
        private readonly ISessionFacade _sessionFacade;
        private readonly IInstrumentFacade _instrumentFacade;
        private readonly IExecutionFacade _executionFacade;
        private readonly ILoginFacade _loginFacade;
        private readonly ISettingsFacade _settingsFacade;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISessionBrowserFacade _sessionBrowserFacade;
        private readonly IAuthorization _authorization;

        /// <summary>
        /// Set when the constructor receives ApplicationVersion.Dde. It adds the history node,
        /// enables comment prompts before saves and is passed to the summary report sections.
        /// </summary>
        private readonly bool _isDdeVersion;

        /// <summary>
        /// No-op until InitializeSession replaces it with UpdateTemporarySession for users who hold
        /// SessionEdit rights.
        /// </summary>
        private Action _updateTemporarySession = () => { };
        /// <summary>
        /// False until InitializeSession runs, so CanSaveCheck reports false while the view is
        /// still being built.
        /// </summary>
        private bool _canSaveSession;
        /// <summary>
        /// Written only through the SessionLoaded setter. It turns true at the end of the initial
        /// UpdateTreeAndInstrument, and until then UpdateDirty and CheckIsDirty ignore changes, so
        /// loading does not mark the session dirty.
        /// </summary>
        private bool _sessionLoaded;
        /// <summary>
        /// False while RunSessionRequested prepares and starts a run. SessionAborted and
        /// AllDataSaved poll it every 100 ms before they touch the trees, and CanAbortSession needs
        /// it to be true. Every exit path of RunSessionRequested after the prepare call sets it
        /// back to true.
        /// </summary>
        private bool _beforeExecutionDone;
        /// <summary>
        /// True for the duration of ImpersonatedSign, so the save it performs does not mark the
        /// session dirty through UpdateDirty.
        /// </summary>
        private bool _isSigning;
        /// <summary>
        /// Written by the Yes and No callbacks of the dialog in ConfirmStepDeletion and returned
        /// once the dialog closes.
        /// </summary>
        private bool _canRemoveStep;
        /// <summary>
        /// Tab selection state from SetViewModelIsSelected; RequestViewActivationIfNotActive reads
        /// it.
        /// </summary>
        private bool _isSelected;
        private Session _session;
        private HistoryViewModel _historyRoot;
        private AddCommentViewModel _addCommentViewModel;
        private PreExecutionPromptViewModel _preExecutionPromptViewModel;
        private SimpleChildWindowViewModel _firstSaveSessionRequiredViewModel;
        private SimpleChildWindowViewModel _confirmAbortViewModel;
        private SimpleChildWindowViewModel _userActionRequiredViewModel;
        private SignSessionViewModel _signSessionViewModel;
        private SummaryRootViewModel _summaryRoot;
        private readonly ILog _log;
        /// <summary>
        /// Remaining time of a pause step that needs no user action. UserActionRequired counts it
        /// down and UpdateExecutingStep displays it.
        /// </summary>
        private TimeSpan _pauseStepTimerCount;
        /// <summary>
        /// Counted down by the shake timer in one-second steps and shown by UpdateExecutingStep for
        /// shake steps.
        /// </summary>
        private TimeSpan _shakeTimeRemaining;
        private Timer _shakeTimer;
        /// <summary>
        /// One-based kinetic iteration numbers queued by _executionFacade_CurrentLoopIteration and
        /// consumed by UpdateExecutingStep for photometric steps; -1 marks the end of a loop. A
        /// fresh queue is made when a kinetic loop step with a LoopCount starts.
        /// </summary>
        private ConcurrentQueue<int> _iterationsQueue = new ConcurrentQueue<int>();
        private Guid _currentStepId;
        private ILayoutManager _layoutManager;
        /// <summary>
        /// Total iterations of the running kinetic loop, or null while it is unknown; it is shown
        /// as the denominator of the reading counter.
        /// </summary>
        private int? _kineticLoopCount;
        /// <summary>
        /// Last one-based kinetic iteration seen, used by UpdateExecutingStep when the queue is
        /// empty and the call comes from a timer.
        /// </summary>
        private int? _currentKineticLoop;
        /// <summary>
        /// True while kinetic iteration events drive the progress display; during that time
        /// _executionFacade_StepStarted does not overwrite the display or the running-step marker.
        /// </summary>
        private bool _kineticLoopHandlingStolen;

        /// <summary>
        /// True while UserActionRequired is handling a request, which lets CanUsePlateCommands
        /// allow plate load in and out during a run.
        /// </summary>
        private bool _canUsePlates;
        /// <summary>
        /// Set by CloseAndSaveSession(true) so that SaveSessionRequested closes the view once the
        /// save finishes. CloseSession clears it.
        /// </summary>
        private bool _closeSessionRequest;
        /// <summary>
        /// Guards Close against running twice. SaveSessionRequest resets it after showing its
        /// dialog, and CloseSession resets it when it refuses to close.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// When true, InitializeSession starts execution right after loading and
        /// ShowSessionDialogAndExecute skips its save step.
        /// </summary>
        private bool _executeImmediatelyAfterOpen;
        /// <summary>
        /// Ids of the protocol root's steps in tree order, refreshed by
        /// UpdateProtocolStepsInOrderList before each ExecuteSessionPrepare call.
        /// </summary>
        private List<Guid> _protocolStepInOrder;
        /// <summary>
        /// _locker guards the write of _currentKineticLoop in the loop-iteration handler. _locker2
        /// serializes UpdateExecutingStep, which is called from the timer thread, from worker tasks
        /// and from facade events.
        /// </summary>
        private object _locker = new object();
        private object _locker2 = new object();
        /// <summary>
        /// Both stay -1 until the first well-loop iteration event arrives.
        /// </summary>
        private int _currentWellLoopIteration = -1;
        private int _wellLoopCount = -1;
        /// <summary>
        /// Holds every MemoryStream made by GetMemoryStream, so Dispose can close the streams
        /// handed to the result grids.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();

        private bool IsSessionValid => ProtocolTreeManager.IsProtocolValid;

        /// <summary>
        /// Write-only: it stores the flag and pushes it to each tree manager that is not null.
        /// </summary>
        private bool SessionLoaded
        {
            set
            {
                _sessionLoaded = value;

                if (ResultTreeManager != null)
                {
                    ResultTreeManager.SessionLoaded = _sessionLoaded;
                }

                if (SummaryTreeManager != null)
                {
                    SummaryTreeManager.SessionLoaded = _sessionLoaded;
                }

                if (ProtocolTreeManager != null)
                {
                    ProtocolTreeManager.SessionLoaded = _sessionLoaded;
                }
            }
        }

        #endregion

        #region public Methods

        /// <summary>
        /// Order matters here: facade handlers are hooked before anything else, the layout manager
        /// is fetched before CreateTreeManagers because ResultTreeManager receives it, and
        /// _eventAggregator is assigned before SubscribeEvents and Initialize read it.
        /// CreateTreeManagers uses the eventAggregator parameter instead of the field.
        /// </summary>
        public SessionViewModel(Session currentData,
            ISessionFacade sessionFacade,
            IInstrumentFacade instrumentFacade,
            IExecutionFacade executionFacade,
            ILoginFacade loginFacade,
            ISettingsFacade settingsFacade,
            ISessionBrowserFacade sessionBrowserFacade,
            Action close,
            IEventAggregator eventAggregator,
            Guid viewId,
            ApplicationVersion version,
            ILog log,
            IAuthorization auth,
            bool executeImmediately)
            : base(viewId)
        {
            _session = currentData;

            _sessionFacade = sessionFacade;
            _instrumentFacade = instrumentFacade;
            _executionFacade = executionFacade;
            _loginFacade = loginFacade;
            _settingsFacade = settingsFacade;
            _sessionBrowserFacade = sessionBrowserFacade;
            _protocolStepInOrder = new List<Guid>();

            // Every ApplicationVersion other than Dde leaves the flag false.
            _isDdeVersion = version == ApplicationVersion.Dde;
            _log = log;
            _authorization = auth;

            // Locking only ever turns on here: a session that is already locked stays locked, and
            // an unlocked session becomes locked for a user without SessionEdit rights. The same
            // expression is re-applied after saves and before execution.
            _session.IsLocked = _session.IsLocked || !_authorization.HasRightsForAny(Activity.SessionEdit);
            ExecutionProgressVm = new ExecutionProgressCircleViewModel();

            // Dispose detaches exactly this set of handlers again, so a handler added here must
            // also be removed there.
            InitializeFacadeEvents(_sessionFacade, _executionFacade);

            _layoutManager = _sessionFacade.GetLayoutManager();

            CreateTreeManagers(eventAggregator, viewId);
            // Keeps dirty tracking off until the initial UpdateTreeAndInstrument in
            // InitializeSession sets it back to true.
            SessionLoaded = false;

            TreeCommands = new SessionTreeCommands(this);
            PanelCommands = new SessionPanelCommands(this);
            _close = close;
            _eventAggregator = eventAggregator;
            _executeImmediatelyAfterOpen = executeImmediately;
            SubscribeEvents();

            // Builds the tree, restores grid settings and starts InitializeSession; it needs the
            // managers, commands and subscriptions created above.
            Initialize();

            SaveAsCmd = new RelayCommand(_ =>
            {
                SummaryTreeManager.SaveAs(ExportCommand.PDF);
            });
        }

       
        #endregion Bindable Methods

        #region Drag and Drop

        /// <summary>
        /// Move is allowed only where ProtocolTreeManager.CanMoveStepTo accepts the dragged data at
        /// the target and position. Before-target and no-position drops get the insert line
        /// adorner; other accepted positions keep whatever adorner the drop info already has.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (ProtocolTreeManager.CanMoveStepTo(dropInfo.Data, dropInfo.TargetItem, dropInfo.InsertPosition))
            {
                dropInfo.Effects = DragDropEffects.Move;

                //Insert adorner draws the red line indicating where the item is dropped.
                if (dropInfo.InsertPosition == RelativeInsertPosition.BeforeTargetItem)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                }

                if (dropInfo.InsertPosition == RelativeInsertPosition.None)
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                }
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Performs no second check; it relies on DragOver having refused invalid positions with
        /// DragDropEffects.None.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            ProtocolTreeManager.MoveStepTo(dropInfo.Data, dropInfo.TargetItem, dropInfo.InsertPosition);
        }

        public void DragCancelled()
        {

        }

        public void Dropped(IDropInfo dropInfo)
        {

        }

        /// <summary>
        /// Drags are only for protocol steps: if any source item is not an IProtocolStepViewModel,
        /// the data is cleared and no effect is allowed. For an executing, executed or locked
        /// session the method returns before the default handler runs, so no drag starts. With null
        /// SourceItems it falls through to the default handler.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.SourceItems != null)
            {
                var allFromCorrectType = dragInfo.SourceItems.Cast<object>().All(i => i is IProtocolStepViewModel);
                if (!allFromCorrectType)
                {
                    dragInfo.Data = null;
                    dragInfo.Effects = DragDropEffects.None;
                    return;
                }

                if (Session.IsExecutingOrExecuted || Session.IsLocked)
                {
                    // Abort.
                    return;
                }
            }

            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDragHandler.StartDrag(dragInfo);
        }

        #endregion Drag and Drop

        #region Overrides

        /// <summary>
        /// Ignored while the session is still loading or a close is already in progress. _closing
        /// is set before OnModelClosing and SaveSessionRequest, so a second call made during the
        /// save prompt is ignored.
        /// </summary>
        public override void Close()
        {
            if (!_sessionLoaded || _closing)
            {
                return;
            }

            _closing = true;
            OnModelClosing();
            SaveSessionRequest();
        }

        public override void Save()
        {
            Save(false);
        }

        /// <summary>
        /// Asks for a new path when the session has no Loaded flag, its stored path is blank, or
        /// the folder of that path no longer exists. With a usable path it saves in place. In both
        /// cases the Dde comment dialog may come in between, and signSession travels as Item3 of
        /// the tuple so that SaveSessionRequested can sign after saving.
        /// </summary>
        public void Save(bool signSession)
        {
            var newSaveWindow = !_session.State.HasFlag(SessionState.Loaded);

            var showAddCommentWIndow = IsUserMessageRequired();
            
            if (!newSaveWindow)
            {
                var path = _session.GetLoadedPath();

                if (string.IsNullOrWhiteSpace(path))
                {
                    newSaveWindow = true;
                }

                if (!newSaveWindow)
                {
                    // For a stored path whose folder has been deleted or renamed since loading,
                    // the check below fails and the user is asked for a new location.
                    var folder = new FileInfo(path).Directory;
                    if (!Directory.Exists(folder.FullName))
                    {
                        newSaveWindow = true;
                    }
                }
            }

            if (newSaveWindow)
            {
                string path;
                if (AskFilePath(out path))
                {
                    if (showAddCommentWIndow)
                    {
                        AddCommentViewModel = new AddCommentViewModel(SaveSessionRequested, path, signSession);
                        AddCommentViewModel.Theme = Theme;
                        AddCommentViewModel.IsOpen = true;
                    }
                    else
                    {                                       
                        // With no comment required, the comment passed on is empty.
                        SaveSessionRequested(new Tuple<string, string, bool>(string.Empty, path, signSession));
                    }
                }
            }
            else
            {
                if (showAddCommentWIndow)
                {
                    AddCommentViewModel = new AddCommentViewModel(SaveSessionRequested, _session.GetLoadedPath(), signSession);
                    AddCommentViewModel.Theme = Theme;
                    AddCommentViewModel.IsOpen = true;
                }
                else
                {                   
                    SaveSessionRequested(new Tuple<string, string, bool>(string.Empty, _session.GetLoadedPath(), signSession));
                }
            }
        }

        /// <summary>
        /// A session never saved (no Loaded flag) falls back to Save. Otherwise the chosen path
        /// goes to SaveAsFunctionality, whose result session opens in a separate view;
        /// executeImmediately stays false here.
        /// </summary>
        public override void SaveAs()
        {
            if ((_session.State & SessionState.Loaded) != SessionState.Loaded)
            {
                Save();
                return;
            }
            var executeImmediately = false;

            if (AskFilePath(out string path))
            {
                if (IsUserMessageRequired())
                {                    
                    AddCommentViewModel = new AddCommentViewModel(
                        parameters => SaveAsFunctionality(parameters.Item1, parameters.Item2, executeImmediately),
                        path, false);
                    AddCommentViewModel.Theme = Theme;
                    AddCommentViewModel.IsOpen = true;
                }
                else
                {                    
                    SaveAsFunctionality(string.Empty, path, executeImmediately);
                }
            }
        }

        /// <summary>
        /// Runs SaveAsNew without autorename and then gives the summary root the current session.
        /// The save itself is async void and may still be running, or waiting on the comment
        /// dialog, when this assignment happens.
        /// </summary>
        public override void SaveAsNew()
        {
            SaveAsNew(false);

            _summaryRoot.Session = _session;
        }

        /// <summary>
        /// executeImmediately also acts as the autorename flag of AskFilePath, so a rerun proposes
        /// a unique name beside the current file. The flag is passed on so the copy opened by
        /// SaveAsNewFunctionality starts executing immediately.
        /// </summary>
        public void SaveAsNew(bool executeImmediately)
        {          
            if (AskFilePath(executeImmediately, out string path))
            {
                if (IsUserMessageRequired())
                {                   
                    AddCommentViewModel = new AddCommentViewModel(
                        parameters => SaveAsNewFunctionality(parameters.Item1, parameters.Item2, executeImmediately),
                        path, false);
                    AddCommentViewModel.Theme = Theme;
                    AddCommentViewModel.IsOpen = true;
                }
                else
                {                    
                    SaveAsNewFunctionality(string.Empty, path, executeImmediately);
                }
            }
        }

        /// <summary>
        /// Saves a new copy through the facade and, on success, publishes OpenSessionView with the
        /// returned session so the host opens it in its own view; this view keeps the original. A
        /// failure is reported as a popup on the UI thread.
        /// </summary>
        public async void SaveAsNewFunctionality(string message, string path, bool executeImmediately = false)
        {
            IsSaving = true;
            var retVal = await _sessionFacade.SessionSaveAsNew(_session, message, path);
            IsSaving = false;

            if (retVal.Success)
            {
                var details = new OpenSessionViewPayload
                {
                    Session = retVal.Session,
                    ExecuteImmediately = executeImmediately
                };

                _eventAggregator.GetEvent<OpenSessionView>().Publish(details);
            }
            else
            {
                DispatcherHelper.Execute(() =>
                {
                    var sessionSaveErrorArgs = new SendMessagePayload
                    {
                        IsPopUp = true,
                        Caption = SessionModule.Resources.SessionModule.SaveSessionErrorCaption,
                        Message = retVal.Message,
                        SendMessageType = SendMessagePayload.MessageType.Exclamation
                    };
                    _eventAggregator.GetEvent<SendMessage>().Publish(sessionSaveErrorArgs);
                });
            }
        }

        /// <summary>
        /// Same flow as SaveAsNewFunctionality, but through SessionSaveAs.
        /// </summary>
        public async void SaveAsFunctionality(string message, string path, bool executeImmediately = false)
        {
            IsSaving = true;
            var retVal = await _sessionFacade.SessionSaveAs(_session, message, path);
            IsSaving = false;

            if (retVal.Success)
            {
                var details = new OpenSessionViewPayload
                {
                    Session = retVal.Session,
                    ExecuteImmediately = executeImmediately
                };

                _eventAggregator.GetEvent<OpenSessionView>().Publish(details);
            }
            else
            {
                DispatcherHelper.Execute(() =>
                {
                    var sessionSaveErrorArgs = new SendMessagePayload
                    {
                        IsPopUp = true,
                        Caption = SessionModule.Resources.SessionModule.SaveSessionErrorCaption,
                        Message = retVal.Message,
                        SendMessageType = SendMessagePayload.MessageType.Exclamation
                    };
                    _eventAggregator.GetEvent<SendMessage>().Publish(sessionSaveErrorArgs);
                });
            }
        }

        /// <summary>
        /// True only when no save is running, InitializeSession has enabled saving, the session is
        /// a verification session or is unlocked, and no run is in progress. For example, a locked
        /// non-verification session returns false even when idle.
        /// </summary>
        public bool CanSaveCheck()
        {
            if (!IsSaving && _canSaveSession)
            {
                if (_session.Verification || !_session.IsLocked)
                {
                    return !IsExecuting;
                }
            }
            return false;
        }

        /// <summary>
        /// Read-only sessions can still be saved under another name through CanSaveAs.
        /// </summary>
        public override bool CanSave() => CanSaveCheck() && !_session.GetReadOnlyFlag();

        /// <summary>
        /// A session in state exactly New has never been saved, so Save As is not offered and
        /// SaveAs would route to Save anyway.
        /// </summary>
        public override bool CanSaveAs() => CanSaveCheck() && !(_session.State == SessionState.New);

        /// <summary>
        /// A new copy is offered only for a saved session that has already been executed;
        /// RerunSession relies on this path.
        /// </summary>
        public override bool CanSaveAsNew() => CanSaveCheck() && _session.State != SessionState.New && _session.IsExecuted;

        /// <summary>
        /// False during loading even when the session's IsDirty flag is set.
        /// </summary>
        public bool IsChanged() => _sessionLoaded && _session.IsDirty;

        /// <summary>
        /// On selection the selected node is re-activated and its ribbon published. On deselection
        /// the node is left, except result entities, and an empty category list clears the ribbon.
        /// </summary>
        public override void SetViewModelIsSelected(bool selected)
        {
            _isSelected = selected;

            if (selected)
            {
                if (SelectedItem != null)
                {
                    SelectedItem.ActivateViewModel(Session);
                    UpdateSelectedItemRibbon();
                }
            }
            else
            {
                if (SelectedItem != null && !(SelectedItem is IResultEntityViewModel))
                {
                    // Allow result view models to have state as deactivation might reset the actual state
                    // if model is in present in e.g. Result and Summary at the same time
                    SelectedItem.LeaveViewModel();
                }

                _eventAggregator.GetEvent<SetToRibbon>().Publish(new List<CategoryModel>());
            }
        }

        #endregion Overrides

        #region Command Implementations

        /// <summary>
        /// Runs the asynchronous pre-check and execution chain; a second request during a run only
        /// shows a message box.
        /// </summary>
        public void ExecuteSession()
        {
            if (IsExecuting)
            {
                DispatcherHelper.Execute(() => { DXMessageBox.Show(Resources.SessionModule.SessionIsAlreadyExecuting); });
            }
            else
            {
                RunPreExecutionChecks();                
            }
        }

        /// <summary>
        /// A rerun is a copy: SaveAsNew(true) proposes a new file name, and the copy opens with
        /// immediate execution.
        /// </summary>
        public void RerunSession()
        {
            SaveAsNew(true);
        }

        /// <summary>
        /// Opens the confirmation on a worker thread; the await completes once the dialog is
        /// closed, not once the abort has finished.
        /// </summary>
        public async void AbortSession()
        {
            await Task.Run(() => ConfirmAbortSession());
        }

        /// <summary>
        /// Users without SessionExecute rights, and simulators of instruments that IsAscentFamily
        /// matches, can never run. Otherwise the session must be neither executed, executing nor
        /// aborted, no local run may be in progress, the instrument must be ready and the protocol
        /// executable. Verification sessions additionally need a valid verification file.
        /// </summary>
        public bool CanExecuteSession()
        {
            if (!_authorization.HasRightsForAll(Activity.SessionExecute)
                || InstrumentIdentification.IsAscentFamily(Session.Instrument.InstrumentType) && _session.Instrument.IsSimulator)
            {
                return false;
            }

            var canExecute = !_session.IsExecutingOrExecuted
                && !_session.IsAborted
                && !IsExecuting
                && InstrumentModel != null
                && InstrumentModel.InstrumentState.CanExecute()
                && ProtocolTreeManager.CanExecuteProtocol;

            if (_session.Verification)
            {
                canExecute = VerificationFileValid(canExecute);
            }

            return canExecute;
        }

        /// <summary>
        /// Needs the same rights and instrument checks as CanExecuteSession, but only an executed
        /// session and a ready instrument.
        /// </summary>
        public bool CanRerunSession()
        {
            if (!_authorization.HasRightsForAll(Activity.SessionExecute)
                || InstrumentIdentification.IsAscentFamily(Session.Instrument.InstrumentType) && _session.Instrument.IsSimulator)
            {
                return false;
            }
            return _session.IsExecuted && InstrumentModel != null && InstrumentModel.InstrumentState.CanExecute();
        }

        public bool IsSessionActive() => IsActive;

        /// <summary>
        /// Requires _beforeExecutionDone, so abort is not offered while ExecuteSessionPrepare is
        /// still running.
        /// </summary>
        public bool CanAbortSession() => IsExecuting && !_session.IsAborted && _beforeExecutionDone;

        /// <summary>
        /// If there has been message with UserAction = False it allows 
        /// using the plates (LoadIn, LoadOut)
        /// </summary>
        /// <returns></returns>
        public bool CanUsePlateCommands() => !IsExecuting || _canUsePlates;

        public bool CanUseDispenserCommands() => true;

        #endregion Command Implementations

        #region ISessionExecutor implementation

        /// <summary>
        /// Sets the flag first so that the RenameRequest raised by CheckIsDirty reports the new
        /// dirty state.
        /// </summary>
        public void UpdateIsDirty()
        {
            UpdateDirty();
            CheckIsDirty();
        }

        /// <summary>
        /// The default true means the protocol changed, which refreshes the result tree.
        /// IsExecuting passes false when a run starts, which calls ExecutionStart instead.
        /// </summary>
        public void ReEvaluateCanExecute(bool fromValidate = true)
        {
            if (InstrumentModel != null)
            {
                InstrumentModel.NotifyCanExecute();
            }

            if (ResultTreeManager != null)
            {
                if (fromValidate)
                {
                    ResultTreeManager.ProtocolUpdated();
                }
                else
                {
                    ResultTreeManager.ExecutionStart();
                }
            }
        }

        /// <summary>
        /// Combines the computed execution properties with the raw Executed and Aborted state
        /// flags, so a session carrying either flag refuses new steps.
        /// </summary>
        public bool CanAddProtocolSteps()
        {
            return !Session.IsExecutingOrExecuted
                && !Session.IsLocked
                && !Session.IsAborted
                && !Session.State.HasFlag(SessionState.Executed)
                && !Session.State.HasFlag(SessionState.Aborted);
        }

        /// <summary>
        /// The Yes callback sets _canRemoveStep to true and No sets it to false. The loop polls
        /// IsOpen every 100 ms, so the answer is returned up to about 100 ms after the dialog
        /// closes.
        /// </summary>
        public async Task<bool> ConfirmStepDeletion(string stepName)
        {
            UserActionRequiredViewModel = new SimpleChildWindowViewModel(c => { _canRemoveStep = true; }, c => { _canRemoveStep = false; }, Guid.NewGuid());

            UserActionRequiredViewModel.Title = Resources.SessionModule.RemoveConfirmationTitle;
            UserActionRequiredViewModel.MessageText = string.Format(Resources.SessionModule.RemoveConfirmationMessage, stepName);
            UserActionRequiredViewModel.OkButtonText = AppWpf_UI_Common.BtnYes;
            UserActionRequiredViewModel.CancelButtonText = AppWpf_UI_Common.BtnNo;
            UserActionRequiredViewModel.Theme = Theme;
            UserActionRequiredViewModel.IsOpen = true;

            while (UserActionRequiredViewModel.IsOpen)
            {
                await Task.Delay(100);
            }

            return _canRemoveStep;
        }
        /// <summary>
        /// Yes starts AbortSessionTask on the thread pool without awaiting it; No only closes the
        /// dialog. The method returns once the dialog is no longer open.
        /// </summary>
        public async Task ConfirmAbortSession()
        {
            var okCallback = new Action<object>(o =>
            {
                Task.Run(() => AbortSessionTask());
            });
            ConfirmAbortViewModel = new SimpleChildWindowViewModel(okCallback, Guid.NewGuid());

            var sessionName = _session != null ? _session.Name : string.Empty;

            ConfirmAbortViewModel.Title = Resources.SessionModule.AbortConfirmationTitle;
            ConfirmAbortViewModel.MessageText = string.Format(Resources.SessionModule.AbortConfirmationMessage, sessionName);
            ConfirmAbortViewModel.OkButtonText = AppWpf_UI_Common.BtnYes;
            ConfirmAbortViewModel.CancelButtonText = AppWpf_UI_Common.BtnNo;
            ConfirmAbortViewModel.Theme = Theme;
            ConfirmAbortViewModel.IsOpen = true;

            while (ConfirmAbortViewModel.IsOpen)
            {
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Shows Run when the session can execute and Rerun when it cannot but can be rerun. In any
        /// other case, such as a missing instrument model, the button is left unchanged.
        /// </summary>
        public void UpdateActiveMainButton()
        {
            if (!CanExecuteSession())
            {
                if (CanRerunSession() && _session.IsExecuted)
                {
                    InstrumentModel.SetActiveMainButton(ActiveMainButton.Rerun);
                }
            }
            else
            {
                InstrumentModel.SetActiveMainButton(ActiveMainButton.Run);
            }
        }

        public void UpdateSessionXmlData()
        {
            UpdateSessionXmlData(Guid.Empty);
        }

        /// <summary>
        /// Does nothing unless asked to check and the session is loaded. It then marks the session
        /// dirty, stores the grid and summary layout, and raises RenameRequest.
        /// </summary>
        public void UpdateSessionXmlData(bool checkIfChanged)
        {
            if (checkIfChanged && _sessionLoaded)
            {
                _session.IsDirty = true;
                UpdateSessionXmlData(Guid.Empty);
                CheckIsDirty();
            }
        }

        /// <summary>
        /// Stores the results root's grid settings for stepId (Guid.Empty from the other overloads)
        /// together with the summary node's current layout in the session's XML data. Without a
        /// results root or grid settings, nothing is written.
        /// </summary>
        public void UpdateSessionXmlData(Guid stepId = default(Guid))
        {
            var resultsRoot = Items.FirstOrDefault(p => p is ResultsRootViewModel) as ResultsRootViewModel;

            if (resultsRoot == null)
            {
                return;
            }

            var gridSettings = resultsRoot.GetGridSettings(stepId);

            if (gridSettings == null)
            {
                return;
            }
            gridSettings.SummaryLayout = SummaryTreeManager.SummaryNode == null ? null : SummaryTreeManager.SummaryNode.CurrentSummaryLayout;
            _session.SetXmlData(gridSettings);
        }

        /// <summary>
        /// Runs only once per completed run: AllDataSaved sets ExportWhenReady, and it is cleared
        /// here before any awaits so that a second call skips the export. The steps are:
        /// verification Excel, save-to file, print and e-mail, each chosen by the summary root's
        /// settings.
        /// </summary>
        public async void ExportSessionData()
        {
            if (ResultTreeManager.ExportWhenReady && IsSessionValid && _session.IsExecuted)
            {
                ResultTreeManager.ExportWhenReady = false;
                if (_session.Verification && SummaryTreeManager.VerificationFileValid)
                {
                    IsGeneratingReport = true;
                    await Task.Run(() => SummaryTreeManager.ExcelVerify(_summaryRoot.VerificationSaveFileName));
                    IsGeneratingReport = false;                    
                }

                // Rejects names containing characters that are invalid in file names or paths, so
                // no save-to export is attempted for them.
                var fileNameIsValid = (Path.GetFileName(_summaryRoot.FileName).IndexOfAny(Path.GetInvalidFileNameChars()) == -1) &&
                    (Path.GetFileName(_summaryRoot.FileName).IndexOfAny(Path.GetInvalidPathChars()) == -1);

                if (_summaryRoot.IsSaveToChecked && fileNameIsValid)
                {
                    // Template exports pass FileNameSaveTo as the template file name and leave the
                    // output name null; SaveExport builds the output name from it.
                    if (_summaryRoot.WriteOption == SaveOptions.Template)
                    {
                        const ExportCommand reportType = ExportCommand.Template;
                        await ExportReportAwaitable(reportType, null, true, Guid.Empty, false, false, _summaryRoot.FileNameSaveTo);
                    }
                    else
                    {
                        // The report type follows the extension: .pdf, .xml and .txt map to their
                        // formats and anything else becomes Excel. For example, a file name ending
                        // in .xlsx or .csv goes to ExportCommand.Excel.
                        var reportType = ExportCommand.Txt;
                        var extension = Path.GetExtension(_summaryRoot.FileName);
                        if (extension.CompareTo(".pdf") == 0)
                        {
                            reportType = ExportCommand.PDF;
                        }
                        else if (extension.CompareTo(".xml") == 0)
                        {
                            reportType = ExportCommand.Xml;
                        }
                        else if (extension.CompareTo(".txt") == 0)
                        {
                            reportType = ExportCommand.Txt;
                        }
                        else
                        {
                            reportType = ExportCommand.Excel;
                        }

                        await ExportReportAwaitable(reportType, _summaryRoot.FileNameSaveTo, true, Guid.Empty, false, false);
                    }
                }

                if (_summaryRoot.IsPrintChecked)
                {
                    ExportReport(ExportCommand.Print);
                }

                // Without a save-to file, an Excel report is written to the temp folder, named
                // after the session, and used as the attachment.
                if (_summaryRoot.IsEmailChecked && !string.IsNullOrEmpty(_summaryRoot.EmailAddress))
                {
                    var filename = _summaryRoot.FileNameSaveTo;
                    if (!_summaryRoot.IsSaveToChecked)
                    {
                        filename = Path.GetTempPath() + Session.Name + ".xlsx";
                        // set file name as temp folder plus session name
                        await ExportReportAwaitable(ExportCommand.Excel, filename, true);
                    }
                    var appSettings = ApplicationSettingsSingleton.Instance.ApplicationSettings;
                    var isEmailSent = await appSettings.EmailServer.SendMailAsync(_summaryRoot.EmailAddress, appSettings.EmailAddress, Resources.SessionModule.SummaryHeader + ". " + Session.Name, string.Empty, filename);
 
                    // The temp copy is deleted only after a successful send; a file saved through
                    // save-to is kept.
                    if (!_summaryRoot.IsSaveToChecked & isEmailSent)
                    {
                        File.Delete(filename); // delete teh temp file
                    }
                }
            }
        }
        #endregion ISessionExecutor implementation

        #region Overrides

        /// <summary>
        /// The handlers compare the event's ViewId with this view's, so events from other open
        /// sessions are ignored.
        /// </summary>
        protected void SubscribeEvents()
        {
            _eventAggregator.GetEvent<PlateTemplateChangedEvent>().Subscribe(UpdatePlateTemplate);
            _eventAggregator.GetEvent<PlatesChangedEvent>().Subscribe(PlatesChanged);
            _eventAggregator.GetEvent<SampleGroupsChangedEvent>().Subscribe(SampleGroupsChanged);
            _eventAggregator.GetEvent<PlateLayoutContentChanged>().Subscribe(PlateLayoutChanged);
        }

        /// <summary>
        /// Called from CloseSession, not from Dispose.
        /// </summary>
        protected void UnSubscribeEvents()
        {
            _eventAggregator.GetEvent<PlateTemplateChangedEvent>().Unsubscribe(UpdatePlateTemplate);
            _eventAggregator.GetEvent<PlatesChangedEvent>().Unsubscribe(PlatesChanged);
            _eventAggregator.GetEvent<SampleGroupsChangedEvent>().Unsubscribe(SampleGroupsChanged);
            _eventAggregator.GetEvent<PlateLayoutContentChanged>().Unsubscribe(PlateLayoutChanged);
        }

        #endregion Overrides
        
        #region Dispose Method

        /// <summary>
        /// Detaches every handler hooked in InitializeFacadeEvents, CreateTreeManagers and
        /// Initialize, disposes all nodes, tree managers, dialogs and the instrument model, stops
        /// the shake timer and closes the grid streams. base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _sessionFacade.ExceptionCaught -= Facade_ExceptionCaught;
                    _sessionFacade.SessionUpdated -= Facade_SessionUpdated;
                    _sessionFacade.DirtyCheckEvent -= Facade_DirtyCheck;

                    _executionFacade.ExceptionCaught -= _executionFacade_ExceptionCaught;
                    _executionFacade.SessionExecuted -= _executionFacade_SessionExecuted;
                    _executionFacade.ExecutionError -= _executionFacade_ExecutionError;
                    _executionFacade.UserActionRequired -= _executionFacade_UserActionRequired;
                    _executionFacade.SessionAborted -= _executionFacade_SessionAborted;
                    _executionFacade.StepStarted -= _executionFacade_StepStarted;
                    _executionFacade.CurrentLoopIteration -= _executionFacade_CurrentLoopIteration;
                    _executionFacade.QuitFromInstrument -= _executionFacade_QuitFromInstrument;
                    _executionFacade.AllDataSaved -= _executionFacade_AllDataSaved;
                    _executionFacade.CommunicationError -= _executionFacade_CommunicationError;

                    _settingsFacade.UpdateApplicationSettingsEvent -= ApplicationSettingsSingleton.Instance.OnAppSettingsUpdated;

                    ApplicationSettingsSingleton.Instance.SettingsChangedEvent -= AppSettingsInstanceOnSettingsChangedEvent;

                    // Nodes are disposed before their managers release them, and the list is
                    // cleared so later node events find it empty.
                    foreach (var e in FlatTreeList)
                    {
                        e.Dispose();
                    }

                    FlatTreeList.Clear();

                    ProtocolTreeManager.NodeAdded -= OnNodeAdded;
                    ProtocolTreeManager.NodeRemoved -= OnNodeRemoved;
                    ProtocolTreeManager.NodeSelected -= OnNodeSelected;
                    ProtocolTreeManager.NodeRenamed -= _summaryRoot.OnNodeRenamed;
                    ProtocolTreeManager.NodeRenamed -= OnNodeRenamed;
                    ProtocolTreeManager.NodeMoved -= _summaryRoot.OnNodeMoved;
                    ProtocolTreeManager.NodeChanged -= _summaryRoot.OnNodeChanged;
                    ProtocolTreeManager.NodeChanged -= OnNodeChanged;
                    ProtocolTreeManager.Dispose();

                    ResultTreeManager.NodeAdded -= OnNodeAdded;
                    ResultTreeManager.NodeRemoved -= OnNodeRemoved;
                    ResultTreeManager.NodeSelected -= OnNodeSelected;
                    ResultTreeManager.NodeAdded -= _summaryRoot.OnNodeAdded;
                    ResultTreeManager.NodeRemoved -= _summaryRoot.OnNodeRemoved;
                    ResultTreeManager.NodeChanged -= _summaryRoot.OnNodeChanged;
                    ResultTreeManager.NodeRenamed -= _summaryRoot.OnNodeRenamed;
                    ResultTreeManager.NodeRenamed -= SummaryTreeManager.OnNodeRenamed;
                    ResultTreeManager.NodeRenamed -= OnNodeRenamed;
                    ResultTreeManager.RecalculationRequestedEvent -= ResultTreeManager_RecalculationRequestedEvent;
                    ResultTreeManager.Dispose();

                    // The summary node may be null, so its layout handler is removed only when it
                    // exists.
                    if (SummaryTreeManager.SummaryNode != null)
                    {
                        SummaryTreeManager.SummaryNode.SummaryLayoutChanged -= OnSummaryLayoutChanged;
                    }
                    SummaryTreeManager.NodeAdded -= OnNodeAdded;
                    SummaryTreeManager.NodeRemoved -= OnNodeRemoved;
                    SummaryTreeManager.NodeSelected -= OnNodeSelected;
                    SummaryTreeManager.Dispose();

                    if (_historyRoot != null)
                    {
                        _historyRoot.SingSessionRequest -= OnSingSessionRequest;
                    }

                    InstrumentModel.InstrumentChanged -= InstrumentModel_InstrumentChanged;
                    InstrumentModel.Dispose();

                    PanelCommands.Clear();
                    PanelCommands = null;
                    OnPropertyChanged(() => PanelCommands);

                    TreeCommands.Clear();
                    TreeCommands = null;
                    OnPropertyChanged(() => TreeCommands);

                    if (AddCommentViewModel != null)
                    {
                        AddCommentViewModel.Dispose();
                    }
                    if (ConfirmAbortViewModel != null)
                    {
                        ConfirmAbortViewModel.Dispose();
                    }
                    if (UserActionRequiredViewModel != null)
                    {
                        UserActionRequiredViewModel.Dispose();
                    }
                    if (FirstSaveSessionRequiredViewModel != null)
                    {
                        FirstSaveSessionRequiredViewModel.Dispose();
                    }

                    if (PreExecutionPromptViewModel != null)
                    {
                        PreExecutionPromptViewModel.Dispose();
                    }

                    if (SignSessionViewModel != null)
                    {
                        SignSessionViewModel.Dispose();
                    }

                    // Stops the timer so its Elapsed handler does not run on a thread-pool thread
                    // after disposal.
                    StopShakeTimer();

                    foreach (var stream in _streams)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        #endregion Dispose Method

        #region Private methods

        private bool AskFilePath(out string path)
        {
            return AskFilePath(false, out path);
        }

        /// <summary>
        /// Loops until the user picks a name that does not exist yet, or cancels, which returns
        /// false with path null. OverwritePrompt is off because existing files are rejected here
        /// with a message and the dialog reopens. With autorename and an existing folder, the
        /// dialog starts with Helpers.GetNewFileName of the current path; otherwise it starts with
        /// the session name.
        /// </summary>
        private bool AskFilePath(bool autorename, out string path)
        {
            path = null;

            var saveFileDlg = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".skax",
                RestoreDirectory = false,
                Filter = @"SkanIt session file (*.skax)|*.skax",
                OverwritePrompt = false,
            };

            var filename = string.Empty;
            var hasUniqueName = false;
            if (autorename)
            {
                var newpath = _session.GetLoadedPath();
                var folder = new FileInfo(newpath).Directory;
                if (Directory.Exists(folder.FullName))
                {
                    filename = Helpers.GetNewFileName(newpath);
                    hasUniqueName = true;
                }
            }

            if (hasUniqueName)
            {
                var fullyQualifiedFilePath = new FileInfo(filename);
                saveFileDlg.InitialDirectory = fullyQualifiedFilePath.Directory.FullName;
                saveFileDlg.FileName = fullyQualifiedFilePath.Name;
            }
            else
            {
                saveFileDlg.FileName = _session.Name;
            }

            while (true)
            {
                var dialogResult = saveFileDlg.ShowDialog();

                if (dialogResult == true)
                {
                    var filePath = saveFileDlg.FileName;

                    // Adds the extension when missing; for example "plate run" becomes "plate
                    // run.skax" before the existence check.
                    if (!string.IsNullOrWhiteSpace(filePath) && !filePath.EndsWith(".skax"))
                    {
                        filePath += ".skax";
                    }

                    if (String.IsNullOrWhiteSpace(filePath))
                    {
                        DispatcherHelper.Execute(() =>
                        {
                            var sessionFileNameEmptyArgs = new SendMessagePayload
                            {
                                IsPopUp = true,
                                Caption = SessionModule.Resources.SessionModule.SaveSessionErrorCaption,
                                Message = SessionModule.Resources.SessionModule.FileNameIsNullOrEmpty,
                                SendMessageType = SendMessagePayload.MessageType.Exclamation
                            };
                            _eventAggregator.GetEvent<SendMessage>().Publish(sessionFileNameEmptyArgs);
                        });
                    }
                    else if (File.Exists(filePath))
                    {
                        // The dialog is reopened after this message because the loop continues.
                        DispatcherHelper.Execute(() =>
                        {
                            var fileExistsArgs = new SendMessagePayload
                            {
                                IsPopUp = true,
                                Caption = SessionModule.Resources.SessionModule.SaveSessionErrorCaption,
                                Message = SessionModule.Resources.SessionModule.NewFileAlreadyExists,
                                SendMessageType = SendMessagePayload.MessageType.Exclamation
                            };
                            _eventAggregator.GetEvent<SendMessage>().Publish(fileExistsArgs);
                        });
                    }
                    else
                    {
                        path = filePath;
                        return true;
                    }
                }
                else
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Skipped while closing or loading; it reports the session's current IsDirty value to the
        /// host through RenameRequest.
        /// </summary>
        private void CheckIsDirty()
        {
            if (!_closing && _sessionLoaded && RenameRequest != null)
            {
                RenameRequest.Invoke(this, new RenameRequestEventArgas { VM = this, HasChangedData = _session.IsDirty });
            }
        }

        /// <summary>
        /// Item1 is the audit comment, Item2 the target path and Item3 whether to sign afterwards.
        /// Grid layouts are written into the session first, and the session name becomes the file
        /// name including its extension. The steps after the error handling run whether the save
        /// succeeded or failed.
        /// </summary>
        private async void SaveSessionRequested(Tuple<string, string, bool> sessionSaveParams)
        {
            IsSaving = true;
            UpdateSessionXmlData();

            _session.Name = Path.GetFileName(sessionSaveParams.Item2);
            _session.SetLoadedPath(sessionSaveParams.Item2);

            var retVal = await _sessionFacade.UpdateSession(_session, sessionSaveParams.Item1);

            if (!retVal.Success)
            {
                // These six file and permission failures lead to a Yes/No question that offers
                // Save As; any other failure shows the facade's message.
                if (retVal.ErrorCode == SessionSaveError.OriginalSessionChanged
                    || retVal.ErrorCode == SessionSaveError.NoPermissions
                    || retVal.ErrorCode == SessionSaveError.FileNotFound
                    || retVal.ErrorCode == SessionSaveError.IOException
                    || retVal.ErrorCode == SessionSaveError.UnauthorizedAccessException
                    || retVal.ErrorCode == SessionSaveError.NoFileInfoAccessRights)
                {
                    var msg = GetErrorMessage(retVal);
                    DispatcherHelper.Execute(() =>
                    {
                        if (DXMessageBox.Show(Application.Current.MainWindow, msg, SessionModule.Resources.SessionModule.SaveSessionErrorCaption,
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            SaveAs();
                        }
                    });
                }
                else
                {
                    DispatcherHelper.Execute(() =>
                    {
                        var sessionSaveErrorArgs = new SendMessagePayload
                        {
                            IsPopUp = true,
                            Caption = SessionModule.Resources.SessionModule.SaveSessionErrorCaption,
                            Message = retVal.Message,
                            SendMessageType = SendMessagePayload.MessageType.Exclamation
                        };
                        _eventAggregator.GetEvent<SendMessage>().Publish(sessionSaveErrorArgs);
                    });
                }
            }

            // Reached after both success and failure; IsSaving is cleared only at this point.
            _sessionFacade.UpdateRecentSession(_session);
            IsSaving = false;

            // A close requested through CloseAndSaveSession takes priority over signing.
            if (_closeSessionRequest)
            {
                CloseSession();
                return;
            }
            else if (sessionSaveParams.Item3)
            {
                SignSession();
            }

            _session.IsLocked = _session.IsLocked || !_authorization.HasRightsForAny(Activity.SessionEdit);
            _summaryRoot.Session = _session;      
        }

        /// <summary>
        /// Maps the six known save error codes to their resource texts and falls back to the
        /// facade's message for any other code or a successful result.
        /// </summary>
        private string GetErrorMessage(RetValSessionBoolString retVal)
        {
            if (!retVal.Success)
            {
                switch (retVal.ErrorCode)
                {
                    case SessionSaveError.OriginalSessionChanged:
                        {
                            return SessionModule.Resources.SessionModule.OriginalSessionChanged;
                        }
                    case SessionSaveError.NoPermissions:
                        {
                            return SessionModule.Resources.SessionModule.SessionFileReadOnly;
                        }
                    case SessionSaveError.FileNotFound:
                        {
                            return SessionModule.Resources.SessionModule.SessionFileNotFound;
                        }
                    case SessionSaveError.IOException:
                        {
                            return SessionModule.Resources.SessionModule.SessionFileIOException;
                        }
                    case SessionSaveError.UnauthorizedAccessException:
                        {
                            return SessionModule.Resources.SessionModule.SessionFileUnauthorizedAccess;
                        }
                    case SessionSaveError.NoFileInfoAccessRights:
                        {
                            return SessionModule.Resources.SessionModule.SessionNoFileInfo;
                        }
                }
            }

            return retVal.Message;
        }

        /// <summary>
        /// Connects first and only then re-checks CanExecuteSession, because the instrument state
        /// it reads can change once the connection is made. The engine is held only for the checks
        /// and released before any dialog. Findings lead to the prompt, whose retry action calls
        /// this method again; no findings go straight to saving and running.
        /// </summary>
        private async void RunPreExecutionChecks()
        {
            await _instrumentFacade.InitializeConnection(_session.Instrument.SerialNumber);

            if (!CanExecuteSession())
            {
                return;
            }

            IsPreChecking = true;
            await _executionFacade.SetEngine(_session.Instrument.SerialNumber);

            var protocolRules = _sessionFacade.GetProtocolRules(_session);
            var info = await _executionFacade.RunPreExecutionChecks(_session, protocolRules);

            var releaseEngineResult = await _executionFacade.ReleaseEngine();
            IsPreChecking = false;

            // A failed release means the connection dropped during the checks, so the run is
            // abandoned with a message.
            if (!releaseEngineResult)
            {
                DXMessageBox.Show(SessionModule.Resources.SessionModule.ConnectionLostDuringPreCheck);
                return;
            }

            if (info != null && info.Any())
            {
                ShowExecutionPromptDialog(info);
            }
            else
            {
                ShowSessionDialogAndExecute();
            }
        }

        /// <summary>
        /// Continue in the prompt proceeds to save and run; the second action repeats the whole
        /// pre-check.
        /// </summary>
        private void ShowExecutionPromptDialog(IList<PreExecutionInformation> infos)
        {
            RequestViewActivationIfNotActive();

            PreExecutionPromptViewModel = new PreExecutionPromptViewModel(_ => { ShowSessionDialogAndExecute(); },
                () => { RunPreExecutionChecks(); })
            {
                Theme = Theme
            };
            PreExecutionPromptViewModel.Update(infos);
            PreExecutionPromptViewModel.IsOpen = true;
        }

        /// <summary>
        /// When execution was requested at open, saving is skipped. A session still in state New
        /// must be saved first, and cancelling the file dialog stops the run. When a comment is
        /// required, saving and running happen in the dialog callback and the early return stops a
        /// second run. An already saved session with no comment required runs without saving.
        /// </summary>
        private void ShowSessionDialogAndExecute()
        {
            if (!_executeImmediatelyAfterOpen)
            {
                RequestViewActivationIfNotActive();

                var newSaveWindow = _session.State == SessionState.New;
                string path = _session.GetLoadedPath();

                // always save new session
                if (newSaveWindow && !AskFilePath(out path))
                {
                    return;
                }

                if (IsUserMessageRequired())
                {
                    AddCommentViewModel = new AddCommentViewModel(parameters =>
                    {
                        SaveSessionRequested(parameters);

                        RunSessionRequested();
                    }, path, false);
                    AddCommentViewModel.Theme = Theme;
                    AddCommentViewModel.IsOpen = true;
                    return;
                }
                else
                {
                    //always save new session
                    if (newSaveWindow)
                    {
                        SaveSessionRequested(new Tuple<string, string, bool>(string.Empty, path, false));
                    }
                }
            }

            RunSessionRequested();
        }

        /// <summary>
        /// The order matters: the Abort button and _beforeExecutionDone are set before any await,
        /// so abort waits for preparation. The step order is refreshed before
        /// ExecuteSessionPrepare, and IsExecuting is set before ExecuteSession so that facade
        /// events arriving during the call see a run in progress.
        /// </summary>
        private async void RunSessionRequested()
        {
            // A selected plate layout is re-activated before the run starts.
            if (SelectedItem is PlateLayoutTreeItemViewModel)
            {
                ((PlateLayoutTreeItemViewModel)SelectedItem).PlateLayout.ActivateViewModel();
            }

            InstrumentModel.SetActiveMainButton(ActiveMainButton.Abort);
            _beforeExecutionDone = false;
            await _executionFacade.SetEngine(_session.Instrument.SerialNumber);

            UpdateProtocolStepsInOrderList();

            var sessionPrepareSuccess = await _executionFacade.ExecuteSessionPrepare(_session, _protocolStepInOrder);

            // A failed prepare still sets _beforeExecutionDone so that waiting handlers are
            // released.
            if (!sessionPrepareSuccess)
            {
                _beforeExecutionDone = true;
                return;
            }

            _session.ExecutedBy = _authorization.GetCurrentUser();
            _session.IsLocked = _session.IsLocked || !_authorization.HasRightsForAny(Activity.SessionEdit);
            _session.ExecutionStart = DateTime.UtcNow;

            // fromRunRequest makes the plate layout node update its session state instead of
            // re-binding the session.
            UpdateTreeAndInstrument(_session, false, true);

            IsExecuting = true;

            var result = _executionFacade.ExecuteSession(_session);
            if (!result)
            {
                _beforeExecutionDone = true;
                IsExecuting = false;
                return;
            }

            _beforeExecutionDone = true;
            InstrumentModel.SetActiveMainButton(ActiveMainButton.Abort);
            _sessionFacade.UpdateRecentSession(_session);
        }

        /// <summary>
        /// Both steps are posted to the dispatcher: first the ribbon is cleared and the item's
        /// ribbon published, then the selection switches. While executing, the posts use Normal and
        /// Send instead of the idle priorities, so they do not wait for the dispatcher to become
        /// idle.
        /// </summary>
        private void OnItemSelected(IBaseTreeViewModel item)
        {
            if (item == null) return;

            var dispatcherPriority = IsExecuting ? DispatcherPriority.Normal : DispatcherPriority.ContextIdle;
            var dispatcherPriority2 = IsExecuting ? DispatcherPriority.Send : DispatcherPriority.ApplicationIdle;

            DispatcherHelper.Execute(() =>
                {
                    _eventAggregator.GetEvent<SetToRibbon>().Publish(new List<CategoryModel>());
                    if (item.Ribbon != null)
                    {
                        _eventAggregator.GetEvent<SetToRibbon>().Publish(new List<CategoryModel> { item.Ribbon });
                    }
                },
                dispatcherPriority);

            DispatcherHelper.Execute(() =>
            {
                OnItemSelectedPostWork(item);
            }, dispatcherPriority2);
        }

        /// <summary>
        /// Leaves the previously selected node. If that node was a changed plate layout, the result
        /// tree reloads and the protocol tree refreshes for the new layout content before the new
        /// item is activated with the session.
        /// </summary>
        private void OnItemSelectedPostWork(IBaseTreeViewModel item)
        {
            if (SelectedItem != null)
            {
                SelectedItem.LeaveViewModel();

                var plateLayoutTreeItem = SelectedItem as PlateLayoutTreeItemViewModel;

                if (plateLayoutTreeItem != null
                    && plateLayoutTreeItem.PlateLayout is PlateLayoutViewModel
                    && plateLayoutTreeItem.PlateLayout.HasChanges)
                {
                    ResultTreeManager.ReloadOnLayoutContentChange();
                    ProtocolTreeManager.OnLayoutContentChange();
                }
            }

            SelectedItem = item;

            if (item != null)
            {
                item.ActivateViewModel(Session);
            }

            SelectedItem.IsBusy = false;
        }

        /// <summary>
        /// Returns at once and runs the cleanup on the thread pool.
        /// </summary>
        private void _executionFacade_SessionAborted(object sender, SessionAbortedEventArgs e)
        {
            Task.Run(() => SessionAborted());
        }

        /// <summary>
        /// Closes any open user-action or abort dialog on the UI thread, releases the engine and
        /// reports the abort. It then waits for RunSessionRequested to finish its preparation
        /// before resetting the running-step marker and updating the result tree.
        /// </summary>
        private async Task SessionAborted()
        {
            if (UserActionRequiredViewModel != null && UserActionRequiredViewModel.IsOpen)
            {
                DispatcherHelper.Execute(() => UserActionRequiredViewModel.IsOpen = false);
            }

            if (ConfirmAbortViewModel != null && ConfirmAbortViewModel.IsOpen)
            {
                DispatcherHelper.Execute(() => ConfirmAbortViewModel.IsOpen = false);
            }

            await _executionFacade.ReleaseEngine();

            IsExecuting = false;
            _eventAggregator.GetEvent<SendMessage>().Publish(new SendMessagePayload { Message = Resources.SessionModule.MsgSessionAborted });
            InstrumentModel.SessionExecuted();

            while (!_beforeExecutionDone)
            {
                await Task.Delay(100);
            }

            ProtocolTreeManager.UpdateProtocolStepRunningStatus(Guid.Empty);
            IsExecuting = false;
            ResultTreeManager.SessionExecuted(_session);
        }

        private void _executionFacade_UserActionRequired(object sender, UserActionEventArgs e)
        {
            Task.Run(() => UserActionRequired(e));
        }

        /// <summary>
        /// Userac action required request from the instrument service
        /// </summary>
        /// <param name="e">info about all information required the required window</param>
        private async Task UserActionRequired(UserActionEventArgs e)
        {
            _canUsePlates = true;

            if (e.UserActionPackage.UserAction)
            {
                while (ConfirmAbortViewModel != null && ConfirmAbortViewModel.IsOpen)
                {
                    await Task.Delay(100);
                }

                if (!_session.State.HasFlag(SessionState.AbortingInternal))
                {
                    RequestViewActivationIfNotActive();

                    // No OK callback: Continue just closes the dialog and the continuation below
                    // resumes the run; Abort opens the abort confirmation.
                    UserActionRequiredViewModel = new SimpleChildWindowViewModel(null, c => AbortSession(), Guid.NewGuid());

                    if (e.UserActionPackage.Message == null || e.UserActionPackage.Message.Trim() == string.Empty)
                    {
                        UserActionRequiredViewModel.MessageText = Resources.SessionModule.UserActionDialogMessage;
                    }
                    else
                    {
                        UserActionRequiredViewModel.MessageText = e.UserActionPackage.Message;
                    }

                    UserActionRequiredViewModel.Title = _session.Name;
                    UserActionRequiredViewModel.Theme = Theme;
                    UserActionRequiredViewModel.IsOpen = true;
                    UserActionRequiredViewModel.OkButtonText = AppWpf_UI_Common.BtnContinue;
                    UserActionRequiredViewModel.CancelButtonText = AppWpf_UI_Common.BtnAbort;

                    while (UserActionRequiredViewModel.IsOpen)
                    {
                        await Task.Delay(100);
                    }
                }
            }
            else
            {
                // A null PauseTime gives zero, so the loop below is skipped and the run resumes at
                // once.
                _pauseStepTimerCount = e.UserActionPackage.PauseTime ?? TimeSpan.Zero;
                var totalTimeMs = _pauseStepTimerCount.TotalMilliseconds;
                ProtocolTreeManager.UpdateProtocolStepRunningStatus(e.UserActionPackage.Id);

                var sw = System.Diagnostics.Stopwatch.StartNew();
                long previousElapsed = 0;
                // 10^7 ticks is one second, so the remaining time is rounded to whole seconds, for
                // example 4.999 s to 5 s.
                int factor = (int)Math.Pow(10.0, 7.0);
                while (sw.ElapsedMilliseconds < totalTimeMs)
                {
                    UpdateExecutingStep(e.UserActionPackage.Id, e.UserActionPackage.Message);
                    // elapsed is the time since the previous pass. A pass right after a full wait
                    // sees about 1000 ms and waits 0 ms; the next sees almost nothing and waits a
                    // full second. The display therefore changes about once a second: a 5 s pause
                    // shows 5, 4, 3 and so on.
                    var elapsed = sw.ElapsedMilliseconds - previousElapsed;
                    previousElapsed = sw.ElapsedMilliseconds;

                    var ms = 1000 - elapsed;
                    await Task.Delay(ms > 0 ? (int)ms : 0);

                    _pauseStepTimerCount -= TimeSpan.FromMilliseconds(elapsed);
                    _pauseStepTimerCount = new TimeSpan((long)(Math.Round(1.0 * _pauseStepTimerCount.Ticks / factor) * factor));
                }
            }

            // Plate commands are allowed again only while the next request is handled.
            _canUsePlates = false;

            if (!_session.State.HasFlag(SessionState.AbortingInternal))
            {
                e.UserActionPackage.Continue = true;
                _executionFacade.HandlerUserAction(e.UserActionPackage);
            }
        }

        /// <summary>
        /// A message that parses as an integer is treated as an instrument error code and
        /// translated for the instrument's serial number. Any other text fails with FormatException
        /// and is shown unchanged.
        /// </summary>
        private void _executionFacade_ExecutionError(object sender, ExecutionErrorEventArgs e)
        {
            DispatcherHelper.Execute(() =>
            {
                string message = string.Empty;
                try
                {
                    int messageCode = Convert.ToInt32(e.ErrorMessage);
                    message = _instrumentFacade.GetTranslatedErrorMessage(Session.Instrument.SerialNumber, messageCode, true);
                }
                catch (FormatException)
                {
                    message = e.ErrorMessage;
                }

                var errArgs = new SendMessagePayload
                {
                    IsPopUp = true,
                    Caption = SessionModule.Resources.SessionModule.ExecutionErrorTitle,
                    Message = message,
                    SendMessageType = SendMessagePayload.MessageType.Exclamation,
                };

                _eventAggregator.GetEvent<SendMessage>().Publish(errArgs);
            });
        }

        /// <summary>
        /// During a live, non-aborted run it shows an error box, starts the abort confirmation,
        /// waits two seconds and then closes the view with a save. In every case the handler ends
        /// by throwing an Exception that wraps the event's message and exception.
        /// </summary>
        private async void _executionFacade_ExceptionCaught(object sender, ExceptionEvent e)
        {
            if (_session.IsExecuting && !_session.IsAborted)
            {
                DispatcherHelper.Execute(() =>
                {
                    DXMessageBox.Show(SessionModule.Resources.SessionModule.UnhandledExceptionMessage, SessionModule.Resources.SessionModule.UnhandlerExceptionTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                });
                await Task.Run(() => AbortSession());
                await Task.Delay((int)TimeSpan.FromSeconds(2).TotalMilliseconds);
                DispatcherHelper.Execute(() => CloseAndSaveSession(true));
            }
            throw new Exception(e.ErrorMessage, e.Exception);
        }

        /// <summary>
        /// Only prepares FileNameSaveTo for the later ExportSessionData; nothing is written to disk
        /// here apart from creating a missing folder. It applies only to save-to exports with a
        /// non-empty, valid name and folder that are not templates.
        /// </summary>
        private void _executionFacade_SessionExecuted(object sender, Platform.Domain.SessionExecutedEventArgs e)
        {
            var reportFileName = string.Empty;
            var reportFolder = string.Empty;

            if (!string.IsNullOrEmpty(_summaryRoot.FileName))
            {
                reportFileName = Path.GetFileName(_summaryRoot.FileName);
                reportFolder = Path.GetDirectoryName(_summaryRoot.FileName);
            }

            var fileNameIsValid = !string.IsNullOrEmpty(reportFileName)
            && reportFileName.IndexOfAny(Path.GetInvalidFileNameChars()) == -1
            && !string.IsNullOrEmpty(reportFolder) && reportFolder.IndexOfAny(Path.GetInvalidPathChars()) == -1;

            if (_summaryRoot.IsSaveToChecked && !string.IsNullOrEmpty(_summaryRoot.FileName) && fileNameIsValid && _summaryRoot.WriteOption != SaveOptions.Template)
            {
                var newFileName = _summaryRoot.FileName;

                // Expands placeholders in the configured name against the session. When the result
                // differs, ignoring case, it becomes the save target; otherwise the configured
                // name is used unchanged.
                _summaryRoot.ExtractFileNamePlaceholders(_session, _summaryRoot.FileName, ref newFileName);

                if (string.Compare(newFileName, _summaryRoot.FileName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    _summaryRoot.FileNameSaveTo = _summaryRoot.FileName;
                }
                else
                {
                    _summaryRoot.FileNameSaveTo = newFileName;
                }

                var folder = Path.GetDirectoryName(_summaryRoot.FileNameSaveTo);

                // A target with no folder is placed in the user's Personal folder, and FileName is
                // rewritten to include that folder.
                if (String.IsNullOrEmpty(folder))
                {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    _summaryRoot.FileName = string.Format("{0}\\{1}", folder, _summaryRoot.FileNameSaveTo);
                }
                else if (!Directory.Exists(folder))
                {
                    // A folder that cannot be created clears both names after a message, which
                    // disables the save-to export for this run.
                    try
                    {
                        Directory.CreateDirectory(folder);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        DispatcherHelper.Execute(() =>
                        {
                            DXMessageBox.Show(SessionModule.Resources.SessionModule.ExportExceptionFileNameAccessDenied,
                                string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
                        });
                        _summaryRoot.FileName = _summaryRoot.FileNameSaveTo = string.Empty;
                        return;
                    }
                    catch (Exception)
                    {
                        DispatcherHelper.Execute(() =>
                        {
                            DXMessageBox.Show(SessionModule.Resources.SessionModule.ExportExceptionFileNameNotValid,
                                 string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
                        });
                        _summaryRoot.FileName = _summaryRoot.FileNameSaveTo = string.Empty;
                        return;
                    }
                }

                // For numbered sequences, Helpers.GetName picks the name from the existing file
                // names with the same extension in the target folder.
                if (_summaryRoot.WriteOption == SaveOptions.NumberedSequence)
                {
                    var fileNames = Directory.GetFiles(Path.GetDirectoryName(_summaryRoot.FileNameSaveTo), "*" + Path.GetExtension(_summaryRoot.FileNameSaveTo)).Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
                    var fileName = Helpers.GetName(Path.GetFileNameWithoutExtension(_summaryRoot.FileNameSaveTo), fileNames);
                    _summaryRoot.FileNameSaveTo = Path.GetDirectoryName(_summaryRoot.FileNameSaveTo) + "\\" + fileName + (Path.GetExtension(_summaryRoot.FileNameSaveTo));
                }

                // Any extension other than .pdf, .xml, .txt or .xlsx gets .xlsx appended; for
                // example "results.csv" becomes "results.csv.xlsx".
                var extension = Path.GetExtension(_summaryRoot.FileNameSaveTo);
                if (extension.CompareTo(".pdf") != 0 && extension.CompareTo(".xml") != 0
                    && extension.CompareTo(".txt") != 0 && extension.CompareTo(".xlsx") != 0
                    && !String.IsNullOrEmpty(_summaryRoot.FileNameSaveTo))
                {
                    _summaryRoot.FileNameSaveTo = string.Format("{0}{1}", _summaryRoot.FileNameSaveTo, ".xlsx");
                }
            }
        }

        /// <summary>
        /// For instruments that IsAscentFamily does not match, any type other than
        /// InstrumentNotConnected shows the connection-lost popup. For matched instruments, shaker
        /// and incubator timeouts show the instrument's own message as a notification. Every other
        /// combination is ignored.
        /// </summary>
        private void _executionFacade_CommunicationError(object sender, CommunicationMessageEventArgs e)
        {
            var isAscent = InstrumentIdentification.IsAscentFamily(Session.Instrument.InstrumentType);

            if (e.Type != CommunicationMessageType.InstrumentNotConnected && !isAscent)
            {
                DispatcherHelper.Execute(() =>
                {
                    var connectionErrorNIOs = SessionModule.Resources.SessionModule.InstrumentConnectectionLost;
                    var errArgs1 = new SendMessagePayload
                    {
                        IsPopUp = true,
                        Caption = SessionModule.Resources.SessionModule.ExecutionErrorTitle,
                        Message = connectionErrorNIOs,
                        SendMessageType = SendMessagePayload.MessageType.Exclamation,
                    };
                    _eventAggregator.GetEvent<SendMessage>().Publish(errArgs1);
                });
                return;
            }

            if ((e.Type == CommunicationMessageType.ShakerTimeout ||
                e.Type == CommunicationMessageType.AscentIncubatorTimeout) && isAscent)
            {
                DispatcherHelper.Execute(() =>
                {
                    var errArgs1 = new SendMessagePayload
                    {
                        IsPopUp = true,
                        Caption = SessionModule.Resources.SessionModule.ExecutionErrorTitle,
                        Message = e.Message,
                        SendMessageType = SendMessagePayload.MessageType.Notification,
                    };
                    _eventAggregator.GetEvent<SendMessage>().Publish(errArgs1);
                });
            }
        }

        private void _executionFacade_AllDataSaved(object sender, EventArgs e)
        {
            Task.Run(() => AllDataSaved());
        }

        /// <summary>
        /// Waits for the run's preparation to end, clears the running marker and releases the
        /// engine. The protocol root is disabled for an executed session, and the results and title
        /// are refreshed on the UI thread. ExportWhenReady is set last, which enables one
        /// ExportSessionData pass.
        /// </summary>
        private async Task AllDataSaved()
        {
            while (!_beforeExecutionDone)
            {
                await Task.Delay(100);
            }

            ProtocolTreeManager.UpdateProtocolStepRunningStatus(Guid.Empty);

            await _executionFacade.ReleaseEngine();

            if (_session.IsExecuted)
            {
                ProtocolTreeManager.RootNode.IsEnabled = false;
            }

            IsExecuting = false;
            InstrumentModel.SessionExecuted();

            DispatcherHelper.Execute(() =>
            {
                ResultTreeManager.SessionExecuted(_session);
            });

            DispatcherHelper.Execute(() =>
            {
                UpdateUIAfterExecution();
            });

            _sessionFacade.UpdateRecentSession(_session);

            ShowHasErrors();            
            ResultTreeManager.ExportWhenReady = true;
        }

        /// <summary>
        /// The warning popup appears only when the session reports execution errors or warnings.
        /// </summary>
        private void ShowHasErrors()
        {
            if (_session.GetExecutionErrorOrWarningFlag())
            {
                _eventAggregator.GetEvent<SendMessage>().Publish(
                    new SendMessagePayload
                    {
                        Message = Resources.SessionModule.AfterExecutionWarnings,
                        IsPopUp = true,
                        Caption = Resources.SessionModule.AfterExecutionWarningsCaption,
                        SendMessageType = SendMessagePayload.MessageType.Exclamation
                    });
            }
        }

        private void _executionFacade_QuitFromInstrument(object sender, SessionAbortedEventArgs e)
        {
        }

        /// <summary>
        /// Null arguments mean no step is running, so the marker is cleared.
        /// </summary>
        private void _executionFacade_StepStarted(object s, StepStartedEventArgs e)
        {
            if (e != null)
            {
                var step = Session.Protocol.GetProtocolStep(e.DomainStepId);
                _currentStepId = step?.Id ?? Guid.Empty;

                // The exact type check means only KineticLoopStep itself, not a derived type,
                // resets the iteration queue and count.
                if (step != null && step.GetType() == typeof(KineticLoopStep))
                {
                    var pst = step as KineticLoopStep;

                    if (pst != null)
                    {
                        if (pst.LoopCount != null)
                        {
                            _iterationsQueue = new ConcurrentQueue<int>();
                            _kineticLoopCount = pst.LoopCount.Value;
                        }
                    }
                }

                // A shake step starts a fresh one-second countdown from its ShakeDuration, or from
                // zero when none is set.
                if (step != null && step.Type == StepType.Shake)
                {
                    var shake = step as ShakeStep;
                    StartShakeTimer(step.Id, shake.ShakeDuration ?? TimeSpan.Zero);
                }

                // While kinetic iteration events own the display, step starts inside the loop
                // leave the display and the running marker unchanged.
                if (!_kineticLoopHandlingStolen)
                {
                    UpdateExecutingStep(e.DomainStepId);
                    ProtocolTreeManager.UpdateProtocolStepRunningStatus(e.DomainStepId);
                }
            }
            else
            {
                ProtocolTreeManager.UpdateProtocolStepRunningStatus(Guid.Empty);
            }
        }

        /// <summary>
        /// Subtracts the given milliseconds, then stops the timer when the current step is not a
        /// shake step or the time has run out, and refreshes the display in either case. A 10 s
        /// shake is stopped on the tenth tick.
        /// </summary>
        private void UpdateShakeTimeRemaining(double? elapsed)
        {
            if (elapsed != null)
            {
                _shakeTimeRemaining -= TimeSpan.FromMilliseconds(elapsed.Value);
            }

            var step = Session.Protocol.GetProtocolStep(_currentStepId);

            var isShakeStep = (step != null) && (step.Type == StepType.Shake);
            var noTimeRemaining = _shakeTimeRemaining <= TimeSpan.Zero;

            if (!isShakeStep || noTimeRemaining)
            {
                StopShakeTimer();
            }
            UpdateExecutingStep(_currentStepId);
        }

        /// <summary>
        /// Replaces any running countdown and shows the starting value at once. System.Timers.Timer
        /// raises Elapsed on a thread-pool thread every 1000 ms.
        /// </summary>
        private void StartShakeTimer(Guid shakeStepId, TimeSpan timeRemaining)
        {
            if (_shakeTimer != null)
            {
                StopShakeTimer();
            }
            _shakeTimeRemaining = timeRemaining;
            UpdateShakeTimeRemaining(null);

            _shakeTimer = new Timer(1000);
            _shakeTimer.Elapsed += _shakeTimer_Elapsed;
            _shakeTimer.Start();
        }

        /// <summary>
        /// Safe to call repeatedly: it returns when no timer exists. It zeroes the remaining time
        /// and releases the timer and its handler.
        /// </summary>
        private void StopShakeTimer()
        {
            if (_shakeTimer == null)
            {
                return;
            }
            _shakeTimeRemaining = TimeSpan.Zero;
            _shakeTimer.Stop();
            _shakeTimer.Elapsed -= _shakeTimer_Elapsed;
            _shakeTimer.Dispose();
            _shakeTimer = null;
        }

        #region counter labels

        /// <summary>
        /// Subtracts the fixed interval instead of the measured time, so each tick counts as
        /// exactly one second.
        /// </summary>
        private void _shakeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateShakeTimeRemaining(_shakeTimer.Interval);
        }

        /// <summary>
        /// Kinetic iterations arrive zero-based and are shown one-based: Iteration 2 with
        /// KineticLoopCount 10 becomes 3/10. A negative iteration marks the loop's end, which hands
        /// display control back to StepStarted and queues -1. Well-loop iterations are stored
        /// one-based in the same way, and a negative one resets the counter to 1.
        /// </summary>
        private void _executionFacade_CurrentLoopIteration(object s, StepIterationChangedEventArgs args)
        {
            if (args.IsKineticIterationChanged)
            {
                _kineticLoopHandlingStolen = true;

                if (args.Iteration >= 0)
                {
                    // A bit ugly. Exec Engine fires twice for kinetic iterations but first the args are uninitialized.
                    _iterationsQueue.Enqueue(args.Iteration + 1);
                    // Time-limited loops keep the count from the step definition or from an
                    // earlier event, which may be null; then only the iteration is shown.
                    if (!args.IsKineticLoopTimeLimited)
                    {
                        _kineticLoopCount = args.KineticLoopCount.Value;
                    }

                    lock (_locker)
                    {
                        _currentKineticLoop = args.Iteration + 1;
                    }

                    UpdateExecutingStep(args.KineticLoopStepId, "kinetic");
                    ProtocolTreeManager.UpdateProtocolStepRunningStatus(args.KineticLoopStepId);
                }
                else
                {
                    _kineticLoopHandlingStolen = false;
                    _iterationsQueue.Enqueue(-1);
                }
            }
            if (args.IsWellLoopIterationChanged)
            {
                if (args.WellLoopIteration >= 0)
                {
                    _currentWellLoopIteration = args.WellLoopIteration.Value + 1;
                    _wellLoopCount = args.WellLoopCount.Value;

                    UpdateExecutingStep(args.WellLoopStepId, "wellloop");
                    ProtocolTreeManager.UpdateProtocolStepRunningStatus(args.WellLoopStepId);
                }
                else
                {
                    _currentWellLoopIteration = 1;
                }
            }

        }

        /// <summary>
        /// Under _locker2, it builds the progress rows for the step with this id; an empty id or an
        /// unknown step does nothing. Photometric steps show the next queued kinetic iteration,
        /// shake steps the remaining time, and timed pause steps the countdown plus message. Other
        /// steps show only their name. message is used only for pause steps.
        /// </summary>
        private void UpdateExecutingStep(Guid id, string message = "", bool fromTimer = false)
        {
            lock (_locker2)
            {
                if (id == Guid.Empty)
                {
                    return;
                }

                var pstep = Session.Protocol.GetProtocolStep(id);

                if (pstep == null)
                {
                    return;
                }

                if (pstep.Type == StepType.Photometric)
                {
                    ExecutionProgressVm.AddOrUpdateRowValue(SessionModule.Resources.SessionModule.ExecutionInfoKeyStepType, pstep.Name, ExecutionInfoId.Name, pstep.Type);
                    var hasIteration = false;
                    int iteration;
                    if (_iterationsQueue.TryDequeue(out iteration))
                    {
                        hasIteration = true;
                        _currentKineticLoop = iteration;
                    }
                    else
                    {
                        // With an empty queue, only timer-driven calls repeat the last known
                        // iteration, provided it is at least 1.
                        if (fromTimer)
                        {
                            if (_currentKineticLoop != null && _currentKineticLoop >= 1)
                            {
                                iteration = _currentKineticLoop.Value;
                                hasIteration = true;
                            }
                        }
                    }
                    if (hasIteration)
                    {
                        // The -1 end marker and any value below 1 add no reading row.
                        if (iteration >= 1)
                        {
                            var readerValue = new StringBuilder();
                            readerValue.Append(iteration);
                            if (_kineticLoopCount != null)
                            {
                                readerValue.Append("/");
                                readerValue.Append(_kineticLoopCount);
                            }
                            ExecutionProgressVm.AddOrUpdateRowValue(SessionModule.Resources.SessionModule.ExecutionInfoKeyReading, readerValue.ToString(), ExecutionInfoId.CurrentIteration, pstep.Type);
                        }
                    }
                }
                else if (pstep.Type == StepType.Shake)
                {
                    ExecutionProgressVm.AddOrUpdateRowValue(SessionModule.Resources.SessionModule.ExecutionInfoKeyStepType, pstep.Name, ExecutionInfoId.Name, pstep.Type);
                    // Fractions of a second are dropped, so 7.6 s remaining is shown as 00:00:07.
                    var t = new TimeSpan(_shakeTimeRemaining.Hours, _shakeTimeRemaining.Minutes, _shakeTimeRemaining.Seconds);
                    ExecutionProgressVm.AddOrUpdateRowValue(SessionModule.Resources.SessionModule.ExecutionInfoShakeTimeRemaining, t.ToString(), ExecutionInfoId.ShakeTimeRemaining, pstep.Type);
                }
                else if (pstep.Type == StepType.Pause)
                {
                    var pauseStep = pstep as PauseStep;
                    if (pauseStep != null)
                    {
                        if (pauseStep.UserAction.HasValue)
                        {
                            if (!pauseStep.UserAction.Value)
                            {
                                // Once the countdown has reached zero, no pause rows are added.
                                if (_pauseStepTimerCount > TimeSpan.Zero)
                                {
                                    ExecutionProgressVm.AddOrUpdateRowValue(SessionModule.Resources.SessionModule.ExecutionInfoKeyStepType, pstep.Name, ExecutionInfoId.Name, pstep.Type);
                                    ExecutionProgressVm.AddOrUpdateRowValue(SessionModule.Resources.SessionModule.ExecutionInfoKeyDuration, _pauseStepTimerCount.ToString(), ExecutionInfoId.ShakeTimeRemaining, pstep.Type);
                                    if (!string.IsNullOrEmpty(message))
                                    {
                                        ExecutionProgressVm.AddOrUpdateRowValue(SessionModule.Resources.SessionModule.ExecutionInfoKeyMessage, message, ExecutionInfoId.Message, pstep.Type);
                                    } 
                                }
                            }
                        }
                    }
                }
                else
                {
                    ExecutionProgressVm.AddOrUpdateRowValue(SessionModule.Resources.SessionModule.ExecutionInfoKeyStepType, pstep.Name, ExecutionInfoId.Name, pstep.Type);
                }

                // Pushes the text to the view synchronously on the UI thread, and only when the
                // progress model reports a change.
                if (ExecutionProgressVm.RequireUpdate)
                {
                    DispatcherHelper.ExecuteNow(() => ExecutionProgressVm.ShowText());
                }
            }
            
        }

        #endregion counter labels

        /// <summary>
        /// Enables saving, then recovers a session stored as executing but neither locked nor
        /// aborted: it records the end time, adds AbortingInternal and Locked, and saves it with a
        /// recovery audit entry. Only after that are the trees filled, the selection applied and
        /// the loaded message sent. With _executeImmediatelyAfterOpen, execution starts at the end.
        /// </summary>
        private async void InitializeSession()
        {
            _session.IsLocked = _session.IsLocked || !_authorization.HasRightsForAny(Activity.SessionEdit);

            //Canceling may lead to temporary session file save. Allow this.
            _canSaveSession = true;

            if (_authorization.HasRightsForAny(Activity.SessionEdit))
            {
                _updateTemporarySession = UpdateTemporarySession;
            }

            if (_session.IsExecuting && !_session.IsLocked && !_session.IsAborted)
            {
                var now = DateTime.UtcNow;
                _session.ExecutionEnd = now;
                _session.State |= SessionState.AbortingInternal;
                _session.State |= SessionState.Locked;

                var retValBoolString = await _sessionFacade.UpdateSession(_session, SessionModule.Resources.SessionModule.AuditTrailRecoveredSavedBeforeRun, AuditTrailActionType.SessionBeforeRunRecoveredSave);

                if (retValBoolString.Success)
                {
                    DispatcherHelper.Execute(() =>
                    {
                        var message = new SendMessagePayload
                        {
                            IsPopUp = true,
                            Caption = SessionModule.Resources.SessionModule.SaveSessionCaption,
                            Message = SessionModule.Resources.SessionModule.AuditTrailRecoveredSavedBeforeRun,
                            SendMessageType = SendMessagePayload.MessageType.Information
                        };
                        _eventAggregator.GetEvent<SendMessage>().Publish(message);
                    });
                }
                else
                {
                    DispatcherHelper.Execute(() =>
                    {
                        var message = new SendMessagePayload
                        {
                            IsPopUp = true,
                            Caption = SessionModule.Resources.SessionModule.SaveSessionErrorCaption,
                            Message = retValBoolString.Message,
                            SendMessageType = SendMessagePayload.MessageType.Exclamation
                        };
                        _eventAggregator.GetEvent<SendMessage>().Publish(message);
                    });
                }
            }

            // initialLoad turns dirty tracking on at its end and marks a never-saved session
            // dirty.
            UpdateTreeAndInstrument(_session, initialLoad: true);
            OnItemSelected(SelectedItem);

            var payload = new SendMessagePayload
            {
                Message = string.Format(SessionModule.Resources.SessionModule.Msg_SessionLoaded, _session.Name)
            };

            _eventAggregator.GetEvent<SendMessage>().Publish(payload);
            if (_executeImmediatelyAfterOpen)
            {
                ExecuteSession();
            }
        }

        private void Facade_ExceptionCaught(object sender, ExceptionEvent e)
        {
        }

        /// <summary>
        /// Copies the new name and refreshes result names before asking the host to retitle the
        /// tab.
        /// </summary>
        private void Facade_SessionUpdated(object sender, Session e)
        {
            if (e == null) return;

            Session.Name = e.Name;
            ResultTreeManager.SessionNameUpdate(e);

            if (RenameRequest != null)
            {
                RenameRequest.Invoke(this, new RenameRequestEventArgas { VM = this });
            }
        }

        private void UpdateUIAfterExecution()
        {
            if (Session == null) return;
            if (RenameRequest != null)
            {
                RenameRequest.Invoke(this, new RenameRequestEventArgas { VM = this });
            }
        }

        private void Facade_DirtyCheck(object sender, object e)
        {
            UpdateIsDirty();
        }

        /// <summary>
        /// Loads application settings synchronously first, because the nodes built next read the
        /// shared settings instance. It then creates the nodes, wires result and protocol events
        /// into the summary root, creates the instrument model, restores grid layouts from the
        /// session XML, builds FlatTreeList and finally calls InitializeSession.
        /// </summary>
        private void Initialize()
        {
            GetApplicationSettings();

            var SessionRoot = new SessionRootViewModel(_session, _sessionFacade, _eventAggregator, ViewId)
            {
                Name = SessionModule.Resources.SessionModule.SessionSummary,
                Type = TreeViewItemType.SessionRoot,
                OnSelected = OnItemSelected,
                IsSelected = true,
            };

            var plateLayout = new PlateLayoutTreeItemViewModel(_eventAggregator, _sessionFacade, _settingsFacade, ViewId, ExportReport, LayoutManager, _authorization)
            {
                Name = SessionModule.Resources.SessionModule.PlateLayoutHeader,
                OnSelected = OnItemSelected,
                IsBusy = true
            };
            // The plate layout starts without a session; UpdateTreeAndInstrument attaches it
            // during InitializeSession.
            plateLayout.SetSession(null);

            var protocolRoot = ProtocolTreeManager.CreateTree();

            var resultRoot = ResultTreeManager.CreateTree();

            _summaryRoot = SummaryTreeManager.CreateTree();

            // Report sections are built from the protocol tree's roots, so the protocol tree has
            // to exist first.
            _summaryRoot.CreateReportSections(_isDdeVersion, ProtocolTreeManager.ProtocolTree.Roots);

            SummaryTreeManager.SummaryNode.SummaryLayoutChanged += OnSummaryLayoutChanged;
            ResultTreeManager.NodeAdded += _summaryRoot.OnNodeAdded;
            ResultTreeManager.NodeRemoved += _summaryRoot.OnNodeRemoved;
            ResultTreeManager.NodeChanged += _summaryRoot.OnNodeChanged;
            ResultTreeManager.NodeRenamed += _summaryRoot.OnNodeRenamed;
            ResultTreeManager.NodeRenamed += SummaryTreeManager.OnNodeRenamed;
            ResultTreeManager.NodeRenamed += OnNodeRenamed;
            ResultTreeManager.RecalculationRequestedEvent += ResultTreeManager_RecalculationRequestedEvent;
            ProtocolTreeManager.NodeRenamed += _summaryRoot.OnNodeRenamed;
            ProtocolTreeManager.NodeRenamed += OnNodeRenamed;
            ProtocolTreeManager.NodeMoved += _summaryRoot.OnNodeMoved;
            ProtocolTreeManager.NodeChanged += _summaryRoot.OnNodeChanged;

            // Create the instrument model.
            InstrumentViewModel instrumentModel = null;
            var protocolRules = _sessionFacade.GetProtocolRules(_session);
            // A session not yet executed gets an editable instrument model built from its
            // instrument type and default plate template, and its instrument changes are followed.
            // An executed or executing session gets a model bound to the recorded instrument, with
            // no change handler.
            if (!_session.IsExecutingOrExecuted)
            {
                instrumentModel = new InstrumentViewModel(_session.Instrument.InstrumentType,
                                                      _eventAggregator,
                                                      _instrumentFacade,
                                                      _settingsFacade,
                                                      this,
                                                      _session.PlateLayout.DefaultPlateTemplate, 
                                                      protocolRules, 
                                                      ViewId);

                instrumentModel.InstrumentNotificationsEnabled(true);
                instrumentModel.InstrumentChanged += InstrumentModel_InstrumentChanged;
            }
            else 
            {
                instrumentModel = new InstrumentViewModel(_session.Instrument,
                                                         _eventAggregator,
                                                         _instrumentFacade,
                                                         _settingsFacade,
                                                         this,
                                                         protocolRules, 
                                                         ViewId);

                instrumentModel.InstrumentNotificationsEnabled(true);
            }

            InstrumentModel = instrumentModel;

            if (_isDdeVersion)
            {
                _historyRoot = new HistoryViewModel(_session, _sessionFacade, ViewId, _authorization)
                {
                    Name = SessionModule.Resources.SessionModule.HistoryHeader,
                    OnSelected = OnItemSelected,
                    IsBusy = true
                };
                _historyRoot.SingSessionRequest += OnSingSessionRequest;

                Items = new ObservableCollection<IBaseTreeViewModel>
                {
                    SessionRoot,
                    plateLayout,
                    protocolRoot,
                    resultRoot,
                    _summaryRoot,
                    _historyRoot
                };
                // Marks whichever root is shown last in the tree.
                _historyRoot.IsLastInList = true;
            }
            else
            {
                Items = new ObservableCollection<IBaseTreeViewModel>
                {
                    SessionRoot,
                    plateLayout,
                    protocolRoot,
                    resultRoot,
                    _summaryRoot,
                };
                _summaryRoot.IsLastInList = true;
            }

            var gridSettings = _session.GetXmlData();
            var resultsRoot = Items.First(p => p is ResultsRootViewModel);
            // Maps every node under the results root to its result entity by Id.
            var resultsEntities = resultsRoot == null ? new Dictionary<Guid, IResultEntityViewModel>() :
                resultsRoot.Children.Flatten().ToDictionary(x => x.Id, y => y as IResultEntityViewModel);

            // The union restores steps that have only initial settings or only current settings;
            // the side that is missing is passed as null.
            foreach (var key in gridSettings.StepGridSettings.Keys.Union(gridSettings.StepInitialGridSettings.Keys))
            {
                if (resultsEntities.TryGetValue(key, out var step))
                {
                    gridSettings.StepInitialGridSettings.TryGetValue(key, out var initialSettings);
                    gridSettings.StepGridSettings.TryGetValue(key, out var settings);
                    SetGridSettings(step, initialSettings, settings);
                }
            }

            if (SummaryTreeManager.SummaryNode != null)
            {
                SummaryTreeManager.SummaryNode.CurrentSummaryLayout = gridSettings.SummaryLayout;
            }

            FlatTreeList = new ObservableCollection<IBaseTreeViewModel>(FlattenList(Items));
            // Area definition nodes start busy until later updates clear them.
            FlatTreeList.Where(s => s is AreaDefinitionViewModel).ToList().ForEach(vm => vm.IsBusy = true);

            IsTreeEnabled = true;

            // InitializeSession is async void, so the auto-export settings below may be
            // initialized before its recovery save finishes.
            InitializeSession();

            resultRoot?.InitializeAutoExportSettings(_session);
        }

        private void OnSummaryLayoutChanged(object sender, EventArgs e)
        {
            UpdateSessionXmlData(true);
        }

        /// <summary>
        /// Pairs each grid id's initial and current layout as two streams; a side with no data gets
        /// an empty stream. For example, initial grids A, B and current grids B, C give A, B and C,
        /// with an empty current stream for A and an empty initial stream for C.
        /// </summary>
        private void SetGridSettings(IResultEntityViewModel step, Dictionary<Guid, SessionXmlModel> initialStepSettings, Dictionary<Guid, SessionXmlModel> stepSettings)
        {
            var stepLayout = (initialStepSettings?.Keys ?? Enumerable.Empty<Guid>())
                .Union(stepSettings?.Keys ?? Enumerable.Empty<Guid>())
                .ToDictionary(
                x => x,
                y => new Tuple<MemoryStream, MemoryStream>(GetMemoryStream(y, initialStepSettings),
                    GetMemoryStream(y, stepSettings)));

            if (step != null)
            {
                step.SetGridSettings(stepLayout);
            }
        }

        /// <summary>
        /// Writes the XML as UTF-8 bytes and leaves the stream's position at the end of the data,
        /// so a reader has to rewind it. The stream is kept in _streams so Dispose can close it.
        /// </summary>
        private MemoryStream GetMemoryStream(Guid gridId, Dictionary<Guid, SessionXmlModel> stepSettings)
        {
            var netMemoryStream = new MemoryStream();
            SessionXmlModel tempModel = null;
            if (stepSettings != null)
            {
                stepSettings.TryGetValue(gridId, out tempModel);
            }

            var xmlString = tempModel == null ? null : tempModel.XmlData;

            if (!string.IsNullOrEmpty(xmlString))
            {
                var array = System.Text.Encoding.UTF8.GetBytes(xmlString);
                netMemoryStream.Write(array, 0, array.Length);
            }
            _streams.Add(netMemoryStream);
            return netMemoryStream;
        }

        /// <summary>
        /// Applies only before the session has run. It copies the chosen instrument into the
        /// session, then on the UI thread passes it to the plate layout node (when the event
        /// carries an instrument), refreshes the protocol tree and returns the protocol's rules to
        /// the instrument model.
        /// </summary>
        private void InstrumentModel_InstrumentChanged(object sender, InstrumentInfoEventArgs e)
        {
            var instrumentViewModel = sender as InstrumentViewModel;

            if (instrumentViewModel != null && !_session.IsExecutingOrExecuted)
            {
                _session.Instrument = instrumentViewModel.Instrument;

                DispatcherHelper.Execute(() =>
                {
                    if (e.Instrument != null)
                    {
                        FlatTreeList.Single(i => i is PlateLayoutTreeItemViewModel).UpdateInstrument(instrumentViewModel.Instrument);
                    }
                    ProtocolTreeManager.OnInstrumentChanged();

                    instrumentViewModel.UpdateProtocolRules(ProtocolTreeManager.ProtocolRules);
                });
            }
        }

        /// <summary>
        /// Nothing is marked dirty before the result tree's initial load is ready, nor for the
        /// initial-load recalculation itself.
        /// </summary>
        private void ResultTreeManager_RecalculationRequestedEvent(object sender, EventArgs e)
        {
            var recalcArgs = e as SessionRecalculationEventArgs;
            if (ResultTreeManager.InitialLoadReady)
            {
                if (recalcArgs != null && recalcArgs.RecalcType == RecalculationType.InitialLoad)
                {
                    return;
                }
                UpdateIsDirty();
            }
        }

        private void GetApplicationSettings()
        {
            var t = _settingsFacade.GetApplicationSettings();
            // Blocks the calling thread until the settings task has completed.
            t.Wait();

            ApplicationSettingsSingleton.Instance.ApplicationSettings = t.Result;
        }

        /// <summary>
        /// The IsBusy guard drops repeated requests. A loaded, clean session opens the sign dialog
        /// directly. Otherwise a dialog without a No button asks for a save first, and its OK runs
        /// Save(true), which signs after saving.
        /// </summary>
        private void OnSingSessionRequest(object sender, Session session)
        {
            if (!session.Equals(session)) return;
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                if (SignSession())
                {
                    return;
                }

                FirstSaveSessionRequiredViewModel = new SimpleChildWindowViewModel(c => Save(true), Guid.NewGuid());

                //Do not allow to cancel first sace before sign
                FirstSaveSessionRequiredViewModel.NoButtonVisible = false;
                FirstSaveSessionRequiredViewModel.Title = Resources.SessionModule.FirstSaveSessionViewTitle;
                FirstSaveSessionRequiredViewModel.MessageText = Resources.SessionModule.FirstSaveSessionViewMessage;
                FirstSaveSessionRequiredViewModel.Theme = Theme;
                FirstSaveSessionRequiredViewModel.IsOpen = true;
                FirstSaveSessionRequiredViewModel.OkButtonText = AppWpf_UI_Common.BtnYes;
                FirstSaveSessionRequiredViewModel.CancelButtonText = AppWpf_UI_Common.BtnNo;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Signing requires a saved (Loaded) session without unsaved changes; it returns false when
        /// the caller has to save first. The comment requirement comes from the application
        /// settings and defaults to true when no settings task is returned.
        /// </summary>
        private bool SignSession()
        {
            if (((_session.State & SessionState.Loaded) == SessionState.Loaded)  && !_session.IsDirty)
            {
                bool IsCommentRequired = true;
                using (Task<ApplicationSettings> retval = _sessionFacade.GetApplicationSettings())
                {
                    if (retval != null)
                    {
                        retval.Wait();
                        if (retval.IsCompleted)
                        {
                            IsCommentRequired = retval.Result.CommentRequired;
                        }
                    }
                }

                SignSessionViewModel = new SignSessionViewModel(SignSessionAction, IsCommentRequired, true);
                SignSessionViewModel.Theme = Theme;
                SignSessionViewModel.IsOpen = true;
                return true;
            }
            return false;
        }		

        private void SignSessionAction(object notUsedParameter)
        {
            var authDlg = new WindowsLogin(_log, _loginFacade);
            // Asks for Windows credentials for the SessionSave activity and signs as the
            // authenticated user.
            authDlg.AuthenticateForAction<object>((user, p) => ImpersonatedSign(user, notUsedParameter), notUsedParameter, Activity.SessionSave);
        }

        /// <summary>
        /// Builds a signature from the dialog's input, the user and the machine keys, attaches the
        /// audit trail data from a SessionTracker, adds it to the session and saves with a
        /// signed-and-saved audit entry. It then refreshes the trees and history. _isSigning keeps
        /// this save from marking the session dirty.
        /// </summary>
        private async void ImpersonatedSign(User user, object notUsedParameter)
        {
            _isSigning = true;

            SessionSignature auditTrailSignature;
            SessionTracker st;

            try
            {
                var signature = new SessionSignature
                {
                    Id = Guid.NewGuid(),
                    UserDomainName = user.DomainName,
                    UserId = user.Id,
                    UserSid = user.Sid,
                    Date = DateTime.UtcNow,
                    Comment = SignSessionViewModel.Comment,
                    PrintName = SignSessionViewModel.PrintName,
                    BehalfOf = SignSessionViewModel.SignedBehalf ? SignSessionViewModel.BehalfOfName : null,
                    AfterRunSigned = _session.IsExecuted,
                    Type = SignSessionViewModel.SignatureType == null ? SignatureType.Session : SignSessionViewModel.SignatureType.Value,
                    SigneePublicKey = user.PublicKey,
                    MachineSid = CryptoProvider.GetMachineSid(),
                    MachinePublicKey = CryptoProvider.GetPublicMachineKey(),
                    Verified = false
                };

                //add also AuditTrail
                st = new SessionTracker(user, null, _session, signature.Comment, true);
                auditTrailSignature = signature;
                auditTrailSignature.DataDump = new SessionSignatureDataDump
                {
                    SignedSession = signature,
                    CompressedXml = st.AuditTrail.DataDump.CompressedXml,
                    UserSid = st.AuditTrail.DataDump.UserSid,
                    UserSignature = st.AuditTrail.DataDump.UserSignature,
                    PublicKey = st.AuditTrail.DataDump.PublicKey
                };

                _session.AddSignature(signature);
                var retValBoolString = await _sessionFacade.UpdateSession(_session, SessionModule.Resources.SessionModule.AuditCommentSignedAndSaved, AuditTrailActionType.SessionSignedAndSaved);

                // A failed save is reported, but the tree refresh below still runs.
                if (!retValBoolString.Success)
                {
                    DispatcherHelper.Execute(() =>
                    {
                        var message = new SendMessagePayload
                        {
                            IsPopUp = true,
                            Caption = SessionModule.Resources.SessionModule.SaveSessionErrorCaption,
                            Message = retValBoolString.Message,
                            SendMessageType = SendMessagePayload.MessageType.Exclamation
                        };
                        _eventAggregator.GetEvent<SendMessage>().Publish(message);
                    });
                }

                UpdateTreeAndInstrument(_session);

                FlatTreeList.OfType<PlateLayoutTreeItemViewModel>().First().SessionSigned(_session);
                ProtocolTreeManager.SessionSigned(_session);
                ResultTreeManager.SessionSigned(_session);

                if (_historyRoot != null)
                {
                    _historyRoot.LoadSessionSignatures();
                }
                _sessionFacade.UpdateRecentSession(_session);

                if (RenameRequest != null)
                {
                    RenameRequest.Invoke(this, new RenameRequestEventArgas { VM = this, HasChangedData = _session.IsDirty });
                }
            }
            finally
            {
                _isSigning = false;                
            }
        }

        private void SaveSessionRequest()
        {
            // A saved, unchanged session closes at once. Otherwise the prompt's Yes saves and then
            // closes, No closes without saving, and Cancel leaves the view open.
            if (_session.State.HasFlag(SessionState.Loaded) && !_session.IsDirty)
            {
                CloseSession();
                return;
            }

            FirstSaveSessionRequiredViewModel = new SimpleChildWindowViewModel(c => CloseAndSaveSession(true), c => CloseAndSaveSession(false), Guid.NewGuid());
            FirstSaveSessionRequiredViewModel.NoButtonVisible = true;
            FirstSaveSessionRequiredViewModel.Title = Resources.SessionModule.SaveSessionWhenClosingTitle;
            FirstSaveSessionRequiredViewModel.MessageText = Resources.SessionModule.SaveSessionWhenClosingMessage;
            FirstSaveSessionRequiredViewModel.Theme = Theme;
            FirstSaveSessionRequiredViewModel.CancelButtonText = AppWpf_UI_Common.BtnCancel;

            RequestViewActivationIfNotActive();

            FirstSaveSessionRequiredViewModel.IsOpen = true;
            // Resetting the flag lets Close run again if the user cancels the prompt.
            _closing = false;
        }

        /// <summary>
        /// Pushes the session into every root and clears their busy state, sets the instrument
        /// model as editable or locked, sets the up/down and delete buttons, and updates the
        /// managers. On initial load it also fetches plate templates and then turns dirty tracking
        /// on.
        /// </summary>
        private async void UpdateTreeAndInstrument(Session session, bool initialLoad = false, bool fromRunRequest = false)
        {
            var flatList = FlattenList(Items).ToList();

            var sessionRoot = flatList.SingleOrDefault(s => s is SessionRootViewModel) as SessionRootViewModel;
            if (sessionRoot != null)
            {
                sessionRoot.Model = session;
                sessionRoot.IsBusy = false;
            }

            var layoutRoot = flatList.SingleOrDefault(s => s is PlateLayoutTreeItemViewModel) as PlateLayoutTreeItemViewModel;

            if (layoutRoot != null)
            {
                if (!fromRunRequest)
                {
                    layoutRoot.SetSession(session);
                }
                else
                {
                    layoutRoot.UpdateSessionState(session);
                }

                layoutRoot.IsBusy = false;
            }

            var instrumentModel = InstrumentModel;
            if (instrumentModel != null)
            {
                instrumentModel.UpdatePlateTemplate(session.PlateLayout.DefaultPlateTemplate);

                // A finished or aborted session always locks the instrument. An unlocked, not-run
                // session, or a verification session that has not run, keeps it editable; every
                // other case locks it.
                if (session.IsExecuted && (session.State.HasFlag(SessionState.Executed) || session.State.HasFlag(SessionState.Aborted)))
                {
                    instrumentModel.Lock(session.Instrument);
                }
                else
                {
                    if ((!session.IsExecutingOrExecuted && !session.IsLocked) ||
                        (!session.IsExecutingOrExecuted && !session.IsExecuted && session.Verification))
                    {
                        instrumentModel.Instrument = session.Instrument;
                    }
                    else
                    {
                        instrumentModel.Lock(session.Instrument);
                    }
                }
            }

            if (_historyRoot != null)
            {
                _historyRoot.IsBusy = false;
            }

            var enableUpDown = (!session.IsExecutingOrExecuted) && (!session.IsLocked);
            foreach (var item in flatList)
            {
                // Result steps stay deletable even after a run, while other nodes follow
                // enableUpDown; without SessionEdit rights no node can be deleted.
                if (item is IResultStepViewModel)
                {
                    item.IsUpDownVisible = false;
                    item.IsDeleteVisible = true;
                }
                else
                {
                    item.IsUpDownVisible = item.IsDeleteVisible = enableUpDown;
                }

                if (!_authorization.HasRightsForAny(Activity.SessionEdit))
                {
                    item.IsDeleteVisible = false;
                }
            }

            ResultTreeManager.Update(session);
            ProtocolTreeManager.Update(session);
            SummaryTreeManager.Update(session);
            _summaryRoot.Update(session);

            UpdateSelectedItemRibbon();

            if (initialLoad)
            {
                await layoutRoot.PlateLayout.GetTemplatesAsync();
            }

            if (InstrumentModel != null)
            {
                InstrumentModel.UpdateProtocolRules(_sessionFacade.GetProtocolRules(_session));
            }

            // Dirty tracking turns on only after loading, so the updates above do not mark the
            // session dirty.
            if (initialLoad)
            {
                SessionLoaded = true;

                /*
                * Update DIRTY state AFRTER the session has been read from xml file.
                * If the session was signed at this point, this change would set the session
                * to unsigned.
                * In this case it means the session has never been stored after being signed.
                * e.g. aborted before the rerun reached the PlateIn (after recover)
                */
                if ((_session.State & SessionState.Loaded) != SessionState.Loaded)
                {
                    UpdateIsDirty();
                }
            }
        }

        private void UpdateSelectedItemRibbon()
        {
            var model = SelectedItem != null ? SelectedItem.Ribbon : null;
            _eventAggregator.GetEvent<SetToRibbon>().Publish(new List<CategoryModel>{ model });
        }

        private async Task UpdateTemporarySessionAsync()
        {
            await _sessionFacade.UpdateTemporarySession(_session);
        }

        private void UpdateTemporarySession()
        {
            _sessionFacade.UpdateTemporarySession(_session);
        }
                
        private IEnumerable<IBaseTreeViewModel> FlattenList(IEnumerable<IBaseTreeViewModel> list)
        {
            var flatList = new List<IBaseTreeViewModel>();

            foreach (var item in list)
            {
                flatList.AddRange(item.Flatten());
            }

            return flatList;
        }

        /// <summary>
        /// Ignores null payloads and events from other views, then passes the new plate layout to
        /// the protocol, result and summary parts.
        /// </summary>
        private void PlatesChanged(PlatesChangedEventParameter param)
        {
            if (param == null || (!Equals(ViewId, param.ViewId)))
            {
                return;
            }

            ProtocolTreeManager.PlatesChanged(param.PlateLayout);
            ResultTreeManager.PlatesChanged(param.PlateLayout);
            _summaryRoot.PlateLayout = param.PlateLayout;
        }

        /// <summary>
        /// Applies a template change to the plate layout node, both managers and the instrument
        /// model; the summary root takes the session's layout.
        /// </summary>
        private void UpdatePlateTemplate(PlateTemplateChangedEventParameter parameter)
        {
            if (parameter == null || (!Equals(ViewId, parameter.ViewId)))
            {
                return;
            }
            FlattenList(Items).First(i => i is PlateLayoutTreeItemViewModel).UpdatePlateTemplate(parameter.PlateTemplate, parameter.PlatesChanged);
            ProtocolTreeManager.UpdatePlateTemplate(parameter.PlateTemplate, parameter.PlatesChanged);
            ResultTreeManager.UpdatePlateTemplate(parameter.PlateTemplate, parameter.PlatesChanged);
            _summaryRoot.PlateLayout = _session.PlateLayout;
            InstrumentModel.UpdatePlateTemplate(parameter.PlateTemplate);
        }

        private void PlateLayoutChanged(SampleGroupsChangedEventParameter parameter)
        {
            if (parameter == null || (!Equals(ViewId, parameter.ViewId)))
            {
                return;
            }
            UpdateIsDirty();

            ProtocolTreeManager.OnLayoutContentChange();
        }

        private void SampleGroupsChanged(SampleGroupsChangedEventParameter parameter)
        {
            if (parameter == null || (!Equals(ViewId, parameter.ViewId)))
            {
                return;
            }
            ProtocolTreeManager.SampleGroupsChanged(parameter.PlateLayout);
            ResultTreeManager.SampleGroupsChanged(parameter.PlateLayout);
        }

        /// <summary>
        /// Ignored during loading and while signing.
        /// </summary>
        private void UpdateDirty()
        {
            if (_sessionLoaded && !_isSigning)
            {
                _session.IsDirty = true;
            }
        }

        private void OnNodeSelected(object sender, TreeNodeEventArgs e)
        {
            OnItemSelected(e.Node);
        }

        private void OnNodeChanged(object sender, TreeNodeEventArgs e)
        {
            UpdateIsDirty();
        }

        /// <summary>
        /// Protocol and summary nodes, but not step results, become the selection, and their parent
        /// is deselected. Only structural step types raise RenameRequest. Every added node joins
        /// FlatTreeList.
        /// </summary>
        private void OnNodeAdded(object sender, TreeNodeEventArgs e)
        {
            var node = e.Node;

            if (!(node is IProtocolStepResultViewModel))
            {
                if (node.Parent != null)
                {
                    node.Parent.IsSelected = false;
                }

                node.IsSelected = true;
                OnPropertyChanged(() => SelectedItem);
            }

            UpdateDirty();

            if (_session.IsDirty)
            {
                if (node is AreaDefinitionViewModel || node is ExecutionBlockViewModel || node is KineticLoopViewModel ||
                    node is PauseViewModel || node is PlateInViewModel || node is PlateOutViewModel ||
                    node is ShakeViewModel)
                {
                    CheckIsDirty();
                }
            }

            FlatTreeList.Add(node);
        }

        /// <summary>
        /// Removes the node from FlatTreeList, reports the dirty state for measurement and
        /// structural step types, and disposes the node last.
        /// </summary>
        private void OnNodeRemoved(object sender, TreeNodeEventArgs e)
        {
            UpdateDirty();
            var node = e.Node;
            FlatTreeList.Remove(node);

            if (_session.IsDirty)
            {
                if (node is AlphaMeasurementViewModel || node is AreaDefinitionViewModel || node is DispenseViewModel ||
                    node is ExecutionBlockViewModel || node is FluorometricMeasurementViewModel ||
                    node is FluorometricFilterMeasurementViewModel || node is FluorometricSpectrumViewModel ||
                    node is KineticLoopViewModel || node is PhotometricMeasurementViewModel ||
                    node is PhotometricMultiWavelengthMeasurementViewModel || node is PhotometricSpectrumViewModel ||
                    node is LuminometricMeasurementViewModel || node is LuminometricSpectrumViewModel ||
                    node is PlateInViewModel || node is PlateOutViewModel || node is PauseViewModel ||
                    node is ShakeViewModel || node is TrfFilterMeasurementViewModel || node is TrfSpectrumViewModel)
                {
                    CheckIsDirty();
                }
            }
            node.Dispose();
        }

        private void OnNodeRenamed(object sender, TreeNodeEventArgs e)
        {
            UpdateIsDirty();
        }

        /// <summary>
        /// Every handler added here is removed again in Dispose.
        /// </summary>
        private void InitializeFacadeEvents(ISessionFacade sessionFacade, IExecutionFacade executionFacade)
        {
            sessionFacade.ExceptionCaught += Facade_ExceptionCaught;
            sessionFacade.SessionUpdated += Facade_SessionUpdated;
            sessionFacade.DirtyCheckEvent += Facade_DirtyCheck;

            executionFacade.ExceptionCaught += _executionFacade_ExceptionCaught;
            executionFacade.SessionExecuted += _executionFacade_SessionExecuted;
            executionFacade.ExecutionError += _executionFacade_ExecutionError;
            executionFacade.UserActionRequired += _executionFacade_UserActionRequired;
            executionFacade.SessionAborted += _executionFacade_SessionAborted;
            executionFacade.StepStarted += _executionFacade_StepStarted;
            executionFacade.CurrentLoopIteration += _executionFacade_CurrentLoopIteration;
            executionFacade.QuitFromInstrument += _executionFacade_QuitFromInstrument;
            executionFacade.AllDataSaved += _executionFacade_AllDataSaved;
            executionFacade.CommunicationError += _executionFacade_CommunicationError;

            _settingsFacade.UpdateApplicationSettingsEvent += ApplicationSettingsSingleton.Instance.OnAppSettingsUpdated;
            ApplicationSettingsSingleton.Instance.SettingsChangedEvent += AppSettingsInstanceOnSettingsChangedEvent;

        }

        /// <summary>
        /// Fetches fresh settings and passes them to every result entity in FlatTreeList.
        /// </summary>
        private async void AppSettingsInstanceOnSettingsChangedEvent(object sender, EventArgs eventArgs)
        {
            var settings = await _settingsFacade.GetApplicationSettings();
            if (FlatTreeList != null && FlatTreeList.Any())
            {
                FlatTreeList.OfType<IResultEntityViewModel>().ForEach(i => i.ApplicationSettingsChanged(settings));
            }
        }

        private async void SettingsFacadeOnUpdateApplicationSettingsEvent(object sender, GenericEvent<bool> genericEvent)
        {
            var settings = await _settingsFacade.GetApplicationSettings();
            FlatTreeList.OfType<IResultEntityViewModel>().ForEach(i => i.ApplicationSettingsChanged(settings));
        }

        /// <summary>
        /// Saving sets _closeSessionRequest, so SaveSessionRequested closes after the save; closing
        /// without saving goes straight to CloseSession.
        /// </summary>
        private void CloseAndSaveSession(bool saveSession)
        {
            if (saveSession)
            {
                _closeSessionRequest = true;
                Save();
            }
            else
            {
                CloseSession();
            }
        }

        /// <summary>
        /// Closes only when nothing is saving or pre-checking and no run is in progress, unless
        /// that run was aborted. It releases the session file, disables instrument notifications,
        /// unsubscribes and calls the host's close action. Otherwise _closing is cleared so a later
        /// Close can try again.
        /// </summary>
        private void CloseSession()
        {
            _closeSessionRequest = false;
            if (!IsSaving && (!IsExecuting || IsExecuting && _session.IsAborted) && !IsPreChecking)
            {
                _sessionFacade.TryReleaseSession(_session.GetLoadedPath());
                if (InstrumentModel != null)
                {
                    InstrumentModel.InstrumentNotificationsEnabled(false);
                    InstrumentModel.Close();
                }
                UnSubscribeEvents();
                _close();
            }
            else
            {
                _closing = false;
            }
        }

        /// <summary>
        /// ResultTreeManager receives the other two managers, so it is created last. The summary
        /// manager's error callback writes to the log at debug level.
        /// </summary>
        private void CreateTreeManagers(IEventAggregator eventAggregator, Guid viewId)
        {
            ProtocolTreeManager = new ProtocolTreeManager(_session, _sessionFacade, eventAggregator, this, viewId);
            ProtocolTreeManager.NodeAdded += OnNodeAdded;
            ProtocolTreeManager.NodeRemoved += OnNodeRemoved;
            ProtocolTreeManager.NodeSelected += OnNodeSelected;
            ProtocolTreeManager.NodeChanged += OnNodeChanged;

            SummaryTreeManager = new SummaryTreeManager(_session, _sessionFacade, _executionFacade, eventAggregator, viewId, ExportReport, this,
                s =>
                    {
                        _log.Write(LogLevel.Debug, s.Message, s, "");
                    },
                    _authorization
                );
            SummaryTreeManager.NodeAdded += OnNodeAdded;
            SummaryTreeManager.NodeRemoved += OnNodeRemoved;
            SummaryTreeManager.NodeSelected += OnNodeSelected;

            ResultTreeManager = new ResultTreeManager(_session, _sessionFacade, _executionFacade, eventAggregator, ProtocolTreeManager, SummaryTreeManager, this, ViewId, _layoutManager, _authorization);
            ResultTreeManager.NodeAdded += OnNodeAdded;
            ResultTreeManager.NodeRemoved += OnNodeRemoved;
            ResultTreeManager.NodeSelected += OnNodeSelected;
        }

        /// <summary>
        /// Passed as the export callback to the plate layout node and the summary manager. It
        /// writes the temporary session first; Guid.Empty exports the whole summary, and any other
        /// id exports that step, optionally as a list.
        /// </summary>
        private async void ExportReport(ExportCommand reportType, string filename = "", bool autoSave = false, Guid stepId = default(Guid),
            bool exportList = false, string templateFileName = null)
        {
            await UpdateTemporarySessionAsync();
            IsGeneratingReport = true;
            ExportData data;
            data = stepId == Guid.Empty ? await SummaryTreeManager.GetExportData(reportType, false, Guid.Empty, false, templateFileName) : await SummaryTreeManager.GetExportData(reportType, true, stepId, exportList, templateFileName);
            IsGeneratingReport = false;
            SaveExport(reportType, filename, autoSave, data, true, templateFileName);
        }

        /// <summary>
        /// Like ExportReport, but it first flushes grid layouts into the session on the UI thread
        /// and lets the caller choose whether to open the file. It always returns true.
        /// </summary>
        private async Task<bool> ExportReportAwaitable(ExportCommand reportType, string filename = "", bool autoSave = false, Guid stepId = default(Guid),
            bool exportList = false, bool openAfterSave = true, string templateFileName = null)
        {
            IsGeneratingReport = true;

            DispatcherHelper.ExecuteNow(UpdateSessionXmlData);

            await UpdateTemporarySessionAsync();
            ExportData data;
            data = stepId == Guid.Empty ? await SummaryTreeManager.GetExportData(reportType, false, Guid.Empty, false, templateFileName) : await SummaryTreeManager.GetExportData(reportType, true, stepId, exportList, templateFileName);
            IsGeneratingReport = false;
            SaveExport(reportType, filename, autoSave, data, openAfterSave, templateFileName);
            return true;
        }

        /// <summary>
        /// Area definition and instrument reports open a preview. PrintDirect and Print show the
        /// print dialog, although Print first tries the summary's stored print settings. Template
        /// exports build their own file name, and all other types are saved by the summary manager.
        /// Null data does nothing.
        /// </summary>
        private void SaveExport(ExportCommand reportType, string filename, bool autoSave, ExportData data, bool openAfterSave = true, string templateFileName = null)
        {
            if (data != null)
            {
                if (reportType == ExportCommand.AreaDefinition || reportType == ExportCommand.InstrumentReport)
                {
                    var designerDisplayName = reportType == ExportCommand.InstrumentReport ? AppWpf_UI_Common.InstrumentReportPreviewTitle : AppWpf_UI_Common.PlateLayoutReportPreviewTitle;
                    HideSaveAsBtn = true;
                    var preview = new ReportPreview(this, designerDisplayName);
                    preview.SetDocumentSource(data.SessionExportData);
                    preview.ShowDialog();
                }
                else if (reportType == ExportCommand.PrintDirect)
                {
                    DispatcherHelper.Execute(() =>
                    {
                        var preview = new ReportPreview(this, string.Empty);
                        preview.ShowPrintDialog(data.SessionExportData);
                    });
                }
                else if (reportType == ExportCommand.Print)
                {
                    // summary tree stores settings from summary tab, get & execute this fecture
                    if (!SummaryTreeManager.PrintExportNow())
                    {
                        // use standard print window
                        DispatcherHelper.Execute(() =>
                        {
                            var preview = new ReportPreview(this, string.Empty);
                            preview.ShowPrintDialog(data.SessionExportData);
                        });
                    } 
                }
                else if(reportType == ExportCommand.Template)
                {
                    var directory = Path.GetDirectoryName(templateFileName);
                    var fileWithoutExt = Path.GetFileNameWithoutExtension(templateFileName);
                    var joinWithDir = Path.Combine(directory, fileWithoutExt);
                    // Invalid file-name characters in the local general date/time text become
                    // underscores, so a time such as 14:07:09 becomes 14_07_09 in the file name
                    // next to the template.
                    var dateTimeCleaned = String.Join("_", DateTime.Now.ToString("G").Split(Path.GetInvalidFileNameChars()));
                    string filenameWithDateExt = joinWithDir + " " + dateTimeCleaned + ".xlsx";
                    SummaryTreeManager.Save(reportType, filenameWithDateExt, openAfterSave);
                }
                else
                {
                    SummaryTreeManager.SaveAs(reportType, filename, autoSave, openAfterSave);
                    _summaryRoot.FileNameSaveTo = _summaryRoot.FileNameSaveTo;
                }    
            }
        }

        /// <summary>
        /// Returns false when the verification file is invalid and otherwise the incoming value.
        /// </summary>
        private bool VerificationFileValid(bool currentCanExecute)
        {
            if (!(SummaryTreeManager.VerificationFileValid))
            {
                return false;
            }

            if (SummaryTreeManager.VerificationFileValid & currentCanExecute)
            {
                return true;
            }

            return currentCanExecute;
        }

        /// <summary>
        /// Comments are required only in the Dde version, where the CommentRequired setting decides
        /// and true is the default when no settings task is returned.
        /// </summary>
        private bool IsUserMessageRequired()
        {
            if (!_isDdeVersion)
            {
                return false;
            }

            bool IsCommentRequired = true;
            using (System.Threading.Tasks.Task<Platform.Domain.ApplicationSettings> retval = _sessionFacade.GetApplicationSettings())
            {
                if (retval != null)
                {
                    retval.Wait();
                    if (retval.IsCompleted)
                    {
                        IsCommentRequired = retval.Result.CommentRequired;
                    }
                }
            }

            return IsCommentRequired;
        }

        /// <summary>
        /// Raises RequestViewActivation only while this tab is not selected.
        /// </summary>
        private void RequestViewActivationIfNotActive()
        {
            if (!_isSelected)
            {
                RequestViewActivation?.Invoke(this, this);
            }
        }

        /// <summary>
        /// Only the protocol root's direct steps are listed, in their current tree order.
        /// </summary>
        private void UpdateProtocolStepsInOrderList()
        {
            _protocolStepInOrder = ProtocolTreeManager.RootNode.ProtocolSteps.Select(x => x.Id).ToList();
        }
        /// <summary>
        /// AbortingInternal is set before the abort request, so UserActionRequired stops prompting
        /// and stops handing control back to the engine. Without a run in progress, only a message
        /// is shown.
        /// </summary>
        private async Task AbortSessionTask()
        {
            if (IsExecuting)
            {
                _session.State |= SessionState.AbortingInternal;
                await _executionFacade.Abort(AbortType.TrueAbort);
            }
            else
            {
                DispatcherHelper.Execute(() => DXMessageBox.Show(SessionModule.Resources.SessionModule.SessionNotExecuting));
            }
        }


        #endregion private methods

    }
}
