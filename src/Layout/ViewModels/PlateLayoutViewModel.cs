/*
 * Edits a session's plate layout and shows it either as a list of plate view models or, when the
 * selected template is a cuvette template, as one cuvette view model. Edits go through the shared
 * ILayoutManager, which also feeds the clipboard, pipet content, template and ribbon child view
 * models along with the undo manager and this instance. Each undoable edit takes a manager
 * snapshot before and after the change and records an undo package. The package holds a
 * state-change action plus an action that refreshes the affected view models; that refresh runs
 * once immediately. Lock state and executed mode gate editing, selection events keep only the
 * sender plate selected, and zoom changes on plates of 384 wells or more are debounced on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Behaviours.Parameters;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using DevExpress.Mvvm.Native;
using Brimerel.MIP.UI.SessionModule.Events;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Domain = Brimerel.MIP.Platform.Domain;
using Size = System.Drawing.Size;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    ///     The plate layout view model.
    /// </summary>
    public class PlateLayoutViewModel : PlateLayoutViewModelBase, IPlateLayoutViewModel, IDisposable
    {
        #region Fields

        /// <summary>
        ///     The layout manager.
        /// </summary>
        protected ILayoutManager _manager;

        /// <summary>
        ///     The add plate command
        /// </summary>
        private readonly ICommand _addPlateCommand;

        /// <summary>
        ///     The remove plate command
        /// </summary>
        private readonly ICommand _removePlateCommand;

        /// <summary>
        ///     The key pressed command for handling the key events.
        /// </summary>
        private readonly ICommand _keyPressedCommand;

        /// <summary>
        ///     The ribbon view model. (Temp)
        /// </summary>
        private readonly PlateLayoutRibbonViewModel _ribbon;

        /// <summary>
        ///     The tree node.
        /// </summary>
        private readonly PlateLayoutTreeItemViewModel _treeNode;

        /// <summary>
        ///     The event aggregator.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        ///     The plate list.
        /// </summary>
        private readonly ObservableCollection<PlateViewModel> _plateList;

        /// <summary>
        ///     The authorization.
        /// </summary>
        private readonly IAuthorization _authorization;

        /// <summary>
        ///     The undo manager.
        /// </summary>
        private PlateLayoutUndoManager _undoManager;

        /// <summary>
        ///     The pipet content view model.
        /// </summary>
        private PipetContentViewModel _pipetContent;

        /// <summary>
        ///     The plate templates view model.
        /// </summary>
        private PlateTemplatesViewModel _plateTemplates;

        /// <summary>
        ///     The clipboard view model.
        /// </summary>
        private ClipboardViewModel _clipboard;

        /// <summary>
        ///     The cuvettes view model.
        /// </summary>
        private CuvettesViewModel _cuvettes;

        /// <summary>
        ///     Informs if the layout editing is locked or not.
        /// </summary>
        private bool _isLocked;

        /// <summary>
        /// Last requested zoom; on large plates it can run ahead of ZoomValue2, which is only
        /// updated once the debounce delay passes without a newer request.
        /// </summary>
        private double _zoomValue;
        /// <summary>
        /// Monitor object for the zoom debounce: the setter pulses it to cancel a pending wait, and
        /// the background task waits on it for 250 ms.
        /// </summary>
        private readonly object _zoomValueLock = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlateLayoutViewModel" /> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="sessionFacade">The session facade.</param>
        /// <param name="settingsFacade">The settings facade.</param>
        /// <param name="session">The session object.</param>
        /// <param name="treeNode">The tree node.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <param name="printLayout">The print layout.</param>
        /// <param name="layoutManager">The layout manager.</param>
        /// <param name="authorization">The authorization.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     session or eventAggregator or sessionFacade
        ///     or treeNode or settingsFacade
        /// </exception>
        public PlateLayoutViewModel(IEventAggregator eventAggregator,
            ISessionFacade sessionFacade,
            ISettingsFacade settingsFacade,
            Session session,
            PlateLayoutTreeItemViewModel treeNode,
            Guid viewId,
            Action<ExportCommand, string, bool, Guid, bool, string> printLayout,
            ILayoutManager layoutManager,
            IAuthorization authorization)
            : base(viewId)
        {
            // Arguments are checked before any field is assigned, so a bad argument leaves no
            // partially wired child view models or subscriptions behind.
            if (sessionFacade == null)
            {
                throw new ArgumentNullException("sessionFacade");
            }

            if (settingsFacade == null)
            {
                throw new ArgumentNullException("settingsFacade");
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            if (treeNode == null)
            {
                throw new ArgumentNullException("treeNode");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // The session must already carry a plate layout with at least one sample group; either
            // failure is reported as an ArgumentException naming the session.
            if (session.PlateLayout == null)
            {
                throw new ArgumentException("Plate layout is missing.", "session");
            }

            if (session.PlateLayout.SampleGroups.Count == 0)
            {
                throw new ArgumentException("No sample groups defined.", "session");
            }

            // These are assigned before UpdateLockState, which raises a property change on this
            // instance.
            _treeNode = treeNode;
            _eventAggregator = eventAggregator;
            _plateList = new ObservableCollection<PlateViewModel>();
            _authorization = authorization;

            // The lock state is computed from the session before the manager is set up, so
            // IsLocked is valid as soon as construction ends.
            UpdateLockState(session);

            // The manager starts editing this session before the undo manager and the child view
            // models are created, since several of them are built from it.
            _manager = layoutManager;
            _manager.EditLayout(session);

            // The undo manager receives this instance, and the same undo manager is then handed to
            // the clipboard and the pipet content so all edits share one history.
            _undoManager = new PlateLayoutUndoManager(this);

            // The fields are assigned directly rather than through the protected setters, so no
            // setter subscriptions happen here; RegisterListeners at the end hooks the events
            // instead.
            _clipboard = new ClipboardViewModel(_manager, _undoManager, viewId, this);
            // The undo manager's listeners are set only after the clipboard has been created.
            _undoManager.SetListeners();

            _plateTemplates = new PlateTemplatesViewModel(eventAggregator,
                _manager,
                sessionFacade,
                settingsFacade,
                this,
                viewId);

            // The ribbon gets this instance and the print callback; Dispose removes it from the UI
            // before disposing it.
            _ribbon = new PlateLayoutRibbonViewModel(eventAggregator, this, viewId, printLayout);
            _pipetContent = new PipetContentViewModel(eventAggregator, _manager, _undoManager, viewId, this);
            // Construction is not counted as a change; undo events and ActivateViewModel change
            // this flag from here on.
            HasChanges = false;

            // No plates exist yet, so the setter returns at once and _zoomValue keeps its default
            // of zero.
            ZoomValue = 0;

            // Add is gated by CanAddPlate, meaning not executed, under the plate limit and in grid
            // mode; remove is gated only by executed mode.
            _addPlateCommand = new RelayCommand(AddPlate, CanAddPlate);
            _removePlateCommand = new RelayCommand(RemovePlate, CanRemovePlate);
            _keyPressedCommand = new RelayCommand(KeyPressed);

            // Resetting zoom goes through the setter, so the same immediate or debounced path is
            // taken as for any zoom change.
            ResetZoomCommand = new RelayCommand((o) => { ZoomValue = 0; });

            // Subscribes to the clipboard, the cuvettes if present, and the undo manager's events;
            // Dispose undoes this through UnregisterListeners.
            RegisterListeners();
        }

        /// <summary>
        /// True when the session is locked or its state carries the Acquiring or Acquired flag;
        /// clipboard, selection and undo shortcuts return early while this holds.
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets a value indicating whether this instance has changes.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has changes; otherwise, <c>false</c>.
        /// </value>
        public bool HasChanges
        {
            // Cleared at construction and on ActivateViewModel, set when an undo is added or an
            // undo or redo is executed.
            get { return Get<bool>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the zoom value.
        /// </summary>
        /// <value>
        /// The zoom value.
        /// </value>
        public override double ZoomValue
        {
            get
            {
                return _zoomValue;
            }
            set
            {
                // Only the first plate's well count is checked, so every plate is treated as
                // having the same size; with no plates the request is dropped and _zoomValue stays
                // unchanged.
                PlateViewModel plateViewModel = Plates.FirstOrDefault();
                if (plateViewModel == null)
                {
                    return;
                }

                // Plates with fewer than 384 wells apply the zoom at once, setting ZoomValue2 and
                // _zoomValue together.
                if (plateViewModel.Wells.Count < 384)
                {
                    ZoomValue2 = _zoomValue = value;
                    OnPropertyChanged("ZoomValue");
                }
                else
                {
                    // For 384 wells or more, the requested value is stored and reported right
                    // away, but ZoomValue2, which drives the heavy redraw, waits for the debounce
                    // below.
                    _zoomValue = value;
                    OnPropertyChanged("ZoomValue");
                    // A wait cursor is shown until a debounce task applies the zoom; that task
                    // restores the arrow cursor.
                    DispatcherHelper.Execute(() => Mouse.OverrideCursor = Cursors.Wait);

                    // Pulsing wakes any task still waiting from an earlier request, so its Wait
                    // returns true and it skips applying the older zoom.
                    lock (_zoomValueLock)
                    {
                        Monitor.PulseAll(_zoomValueLock);
                    }

                    // Example: three slider moves 100 ms apart each pulse the previous waiter, so
                    // only the last task times out after 250 ms and applies the final _zoomValue
                    // once.
                    Task.Run(() =>
                    {
                        lock (_zoomValueLock)
                        {// wait 250ms, if not updated apply the zoom
                            // Monitor.Wait returns false only when the full 250 ms passes without
                            // a pulse, meaning no newer zoom arrived.
                            if (!Monitor.Wait(_zoomValueLock, 250))
                            {
                                // ZoomValue2 and the cursor are UI-bound, so they are updated
                                // through the dispatcher rather than on the pool thread.
                                DispatcherHelper.Execute(() =>
                                {
                                    ZoomValue2 = _zoomValue;
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                });
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        ///     Gets the ribbon view model.
        /// </summary>
        public PlateLayoutRibbonViewModel Ribbon
        {
            get { return _ribbon; }
        }

        /// <summary>
        ///     Gets the undo manager.
        /// </summary>
        public PlateLayoutUndoManager UndoManager
        {
            get { return _undoManager; }

            protected set
            {
                // The old undo manager is unhooked and disposed before it is replaced, so its
                // events no longer reach this instance.
                if (_undoManager != null)
                {
                    UndoManager.UndoExecuted -= UndoManager_UndoOrRedoExecuted;
                    UndoManager.RedoExecuted -= UndoManager_UndoOrRedoExecuted;
                    UndoManager.UndoAdded -= UndoManager_UndoAdded;
                    UndoManager.Dispose();
                }

                // Assigning null is allowed: the old manager is released and nothing is
                // subscribed.
                _undoManager = value;

                if (_undoManager != null)
                {
                    UndoManager.UndoExecuted += UndoManager_UndoOrRedoExecuted;
                    UndoManager.RedoExecuted += UndoManager_UndoOrRedoExecuted;
                    UndoManager.UndoAdded += UndoManager_UndoAdded;
                }
            }
        }

        /// <summary>
        ///     Gets the clipboard view model.
        /// </summary>
        public ClipboardViewModel Clipboard
        {
            get { return _clipboard; }

            protected set
            {
                // The outgoing clipboard is unhooked and disposed before the field changes, and
                // the new one is hooked so that visibility updates keep following HasContent.
                if (_clipboard != null)
                {
                    _clipboard.PropertyChanged -= Clipboard_PropertyChanged;
                    _clipboard.Dispose();
                }

                _clipboard = value;

                if (_clipboard != null)
                {
                    _clipboard.PropertyChanged += Clipboard_PropertyChanged;
                }
            }
        }

        /// <summary>
        ///     Gets the pipet content view model.
        /// </summary>
        public PipetContentViewModel PipetContent
        {
            get { return _pipetContent; }
            protected set
            {
                // Replacing the pipet content disposes the old instance; no events of it are
                // subscribed here.
                if (_pipetContent != null)
                {
                    _pipetContent.Dispose();
                }

                _pipetContent = value;
            }
        }

        /// <summary>
        ///     Gets the plate templates view model.
        /// </summary>
        public PlateTemplatesViewModel PlateTemplates
        {
            get { return _plateTemplates; }
            protected set
            {
                if (_plateTemplates != null)
                {
                    _plateTemplates.Dispose();
                }

                _plateTemplates = value;
            }
        }

        /// <summary>
        ///     Gets the plates.
        /// </summary>
        public ObservableCollection<PlateViewModel> Plates
        {
            get { return _plateList; }
        }

        /// <summary>
        ///     Gets the cuvettes.
        /// </summary>
        public CuvettesViewModel Cuvettes
        {
            get { return _cuvettes; }
            protected set
            {
                // Every plate view model shares the same SelectionChanged handler, so the cuvettes
                // are detached from it before disposal and attached when they replace the old
                // ones.
                if (_cuvettes != null)
                {
                    _cuvettes.SelectionChanged -= Selector_SelectionChanged;
                    _cuvettes.Dispose();
                }

                _cuvettes = value;

                if (_cuvettes != null)
                {
                    _cuvettes.SelectionChanged += Selector_SelectionChanged;
                }

                // Raised even when null is assigned, which SetPlates does when it switches to grid
                // mode.
                OnPropertyChanged("Cuvettes");
            }
        }

        /// <summary>
        ///     Gets the add plate command.
        /// </summary>
        public ICommand AddPlateCommand
        {
            get { return _addPlateCommand; }
        }

        /// <summary>
        ///     Gets the remove plate command.
        /// </summary>
        public ICommand RemovePlateCommand
        {
            get { return _removePlateCommand; }
        }

        /// <summary>
        ///     Gets the key pressed command.
        /// </summary>
        public ICommand KeyPressedCommand
        {
            get { return _keyPressedCommand; }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is pipet content visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is pipet content visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsPipetContentVisible
        {
            // Pipet content and clipboard panels alternate: exactly one of these two properties is
            // true, depending on whether the clipboard holds content.
            get { return !Clipboard.HasContent; }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is clipboard visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is clipboard visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsClipboardVisible
        {
            get { return Clipboard.HasContent; }
        }

        /// <summary>
        ///     Gets a value indicating whether this layout contains plates (volume, bead or Microplate).
        /// </summary>
        /// <value>
        ///     <c>true</c> if [show grid]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowGrid
        {
            get
            {
                // With no template selected the grid mode is assumed; only a selected template of
                // type Cuvette switches to cuvette mode.
                return PlateTemplates.SelectedPlateTemplate == null ||
                       PlateTemplates.SelectedPlateTemplate.Type != PlateTemplateType.Cuvette;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has selection.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has selection; otherwise, <c>false</c>.
        /// </value>
        public bool HasSelection
        {
            get
            {
                // In cuvette mode only the cuvettes' selection counts, and in grid mode any plate
                // with selected items makes this true.
                if (!ShowGrid)
                {
                    return Cuvettes.SelectedItems.Any();
                }

                return Plates.Any(p => p.SelectedItems.Any());
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has selection samples.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has sample selection; otherwise, <c>false</c>.
        /// </value>
        public bool HasSelectionContent
        {
            get
            {
                if (!ShowGrid)
                {
                    // Counts only selected wells that hold a sample, so an empty selected well
                    // gives false.
                    return Cuvettes.SelectedWells.Any(w => w.HasSample);
                }

                return Plates.Any(p => p.SelectedWells.Any(w => w.HasSample));
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has selection contained other samples except spesific blank's one.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has selection contained other samples except spesific blank's one; otherwise, <c>false</c>.
        /// </value>
        public bool HasSelectionContentWithoutSpesificBlank
        {
            get
            {
                if (!ShowGrid)
                {
                    // A well counts only if it holds a sample that is not a specific blank; a
                    // selection of specific blanks alone gives false.
                    return Cuvettes.SelectedWells.Any(w =>w.HasSample && !w.Sample.IsSpecificBlank);
                }

                return Plates.Any(p => p.SelectedWells.Any(w => w.HasSample && !w.Sample.IsSpecificBlank));
            }
        }

        /// <summary>
        ///     Gets a value indicating whether is not executed or executing.
        /// </summary>
        public bool IsNotExecutedOrExecuting
        {
            // Mirrors the manager's executed mode; UpdateSessionState raises the change after it
            // updates the manager.
            get { return !_manager.IsExecutedMode; }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Updates the lock state.
        /// </summary>
        /// <param name="session">The session.</param>
        public void UpdateLockState(Session session)
        {
            // Example: a session that is not locked but whose state has the Acquired flag gives
            // true, as does one that is only locked.
            _isLocked = session.IsLocked
            || session.State.HasFlag(SessionState.Acquiring)
            || session.State.HasFlag(SessionState.Acquired);

            // Raised on every call, even when the value does not change.
            OnPropertyChanged(() => IsLocked);
        }
        /// <summary>
        ///     Gets the templates async.
        /// </summary>
        public async Task GetTemplatesAsync()
        {
            // Loads the template list into the templates view model; callers await it before
            // relying on SelectedPlateTemplate.
            await PlateTemplates.SetPlateTemplatesAsync();
        }

        /// <summary>
        ///     Activates the view model.
        /// </summary>
        public void ActivateViewModel()
        {
            // Activating the view resets the change flag, so changes are tracked per activation.
            HasChanges = false;
        }

        /// <summary>
        ///     Leaves the view model.
        /// </summary>
        public void LeaveViewModel()
        {
        }

        /// <summary>
        ///     Loads the ribbon.
        /// </summary>
        public void LoadRibbon()
        {
            // Adds the ribbon for this view, or updates it if it is already there.
            _ribbon.AddOrUpdate();
        }

        /// <summary>
        ///     Updates the session state.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <exception cref="System.ArgumentNullException">session</exception>
        public void UpdateSessionState(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Compares the new session's executing state with the manager's mode before SetSession
            // changes it; a switch into or out of execution wipes the undo and redo history.
            if (session.IsExecutingOrExecuted != _manager.IsExecutedMode)
            {
                _undoManager.ClearAll();
            }

            // After the manager holds the new session, the lock state, command availability and
            // editability of templates and ribbon are refreshed from it.
            _manager.SetSession(session);
            UpdateLockState(session);
            ((IOwnedCommand)AddPlateCommand).RaiseCanExecuteChanged();
            ((IOwnedCommand)RemovePlateCommand).RaiseCanExecuteChanged();
            PlateTemplates.UpdateEditability();
            Ribbon.UpdateEditability();

            // Raised last, once the manager reflects the new session.
            OnPropertyChanged(() => IsNotExecutedOrExecuting);
        }

        /// <summary>
        ///     Determines whether [can add plate] [the specified parameter].
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        ///     <c>true</c> if this instance can add plate; otherwise, <c>false</c>.
        /// </returns>
        public bool CanAddPlate(object param = null)
        {
            // The limit depends on the selected template's well count: ten plates for 96 wells or
            // fewer, otherwise five.
            int maxPlates = GetMaxPlateCount();
            // Example: a 96-well template with 10 plates shown gives false; in cuvette mode it is
            // always false because ShowGrid is false.
            return !_manager.IsExecutedMode && Plates.Count < maxPlates && ShowGrid;
        }

        /// <summary>
        ///     Determines whether [can add cuvette] [the specified parameter].
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        ///     <c>true</c> if this instance can add plate; otherwise, <c>false</c>.
        /// </returns>
        public bool CanAddCuvette(object param = null)
        {
            // Cuvettes can be added only in cuvette mode and when the manager is not in executed
            // mode.
            return !_manager.IsExecutedMode && !ShowGrid;
        }

        /// <summary>
        ///     Determines whether this instance can print layout.
        /// </summary>
        public bool CanPrintLayout()
        {
            // Without an authorization object printing is not offered.
            return _authorization != null && _authorization.HasRightsForAny(Activity.PrintLayout);
        }

        /// <summary>
        ///     Updates the plate template.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">if set to <c>true</c> [platesChanged].</param>
        /// <exception cref="System.ArgumentNullException">plateTemplate</exception>
        public void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged)
        {
            if (plateTemplate == null)
            {
                throw new ArgumentNullException("plateTemplate");
            }

            // The tree node shows busy until the background rebuild finishes; the last step in the
            // lambda clears it.
            _treeNode.IsBusy = true;
            // The whole rebuild runs through DispatcherHelper.ExecuteInBackground, so this method
            // returns before the plates or cuvettes are recreated.
            DispatcherHelper.ExecuteInBackground(() =>
            {
                // Existing plate view models are unhooked and disposed first, and the change
                // notifications let bound views drop them and re-evaluate ShowGrid.
                ClearPlateList();
                OnPropertyChanged(() => Plates);
                OnPropertyChanged(() => ShowGrid);

                // Pipet content is updated before the views are built because SetPlates and
                // SetCuvettes read its replicate size, sample groups and blank setting.
                PipetContent.UpdatePlateTemplate(plateTemplate, platesChanged);

                // ShowGrid is read again here, after the template change, to pick between plates
                // and cuvettes.
                if (ShowGrid)
                {
                    SetPlates();
                }
                else
                {
                    SetCuvettes();
                    // In cuvette mode the replicate template becomes one row as wide as the
                    // cuvette count, for example 4 cuvettes give 4 by 1.
                    PipetContent.Replicates.UpdateTemplateSize(Cuvettes.Cuvettes.Count, 1);
                }

                // A real plate change invalidates recorded undo steps and clipboard wells that
                // refer to the old plates, so both are emptied.
                if (platesChanged)
                {
                    UndoManager.ClearAll();
                    Clipboard.Clear();
                }

                // The ribbon is told about the new template after the plates or cuvettes exist.
                Ribbon.PlateTemplateChanged();
                _treeNode.IsBusy = false;
            });
        }

        /// <summary>
        ///     Updates the instrument.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        public void UpdateInstrument(Instrument instrument)
        {
            // Reloads the templates for the current setup and refreshes the selection; the task is
            // not awaited, so this returns before that finishes.
            PlateTemplates.SetPlateTemplatesAndUpdateCurrentAsync();
        }

        /// <summary>
        ///     Determines whether this instance can change plate template.
        /// </summary>
        public bool CanChangePlateTemplate()
        {
            // The question is asked only when the clipboard holds content; its default answer is
            // No, and answering No keeps the current template.
            if (Clipboard.HasContent && MessageBoxResult.No ==
                ValidationHelper.ShowMessageBoxQuestion(SessionModule.Resources.SessionModule.PlateTemplateChangeClipboardConfimationMessage,
                    SessionModule.Resources.SessionModule.PlateTemplateChange, MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        internal void Cancel()
        {
            // Nothing is cancelled while locked; otherwise a pending clipboard operation is
            // cancelled through the clipboard's own command.
            if (IsLocked)
            {
                return;
            }

            if (Clipboard.HasContent)
            {
                Clipboard.CancelCommand.Execute(null);
            }
        }

        /// <summary>
        /// Updates the wells.
        /// </summary>
        /// <param name="plateId">The plate id.</param>
        /// <param name="idList">The identifier list.</param>
        /// <exception cref="System.ArgumentException">Invalid plate id. - plateId</exception>
        internal void UpdateWells(Guid plateId, IList<Guid> idList)
        {
            // An empty id is rejected, while an id that matches no plate is ignored silently.
            if (plateId == Guid.Empty)
            {
                throw new ArgumentException("Invalid plate id.", "plateId");
            }

            // SingleOrDefault throws if two plate view models share the same id.
            PlateViewModel plateViewModel = Plates.SingleOrDefault(p => p.Plate.Id == plateId);

            if (plateViewModel != null)
            {
                plateViewModel.UpdateWells(idList);
            }
        }

        internal PlateViewModel GetPlate(Guid plateId)
        {
            if (plateId == Guid.Empty)
            {
                throw new ArgumentException("Plate id cannot be empty.", "plateId");
            }

            // Returns null when no plate view model carries this id.
            return Plates.SingleOrDefault(p => p.Plate.Id == plateId);
        }

        /// <summary>
        /// Gets the wells.
        /// </summary>
        /// <param name="sampleId">The sample id.</param>
        /// <returns>The related wells.</returns>
        internal IEnumerable<WellViewModel> GetWells(Guid sampleId)
        {
            List<WellViewModel> wells;

            // The search covers every plate in grid mode or the cuvettes otherwise; wells without
            // a sample are skipped.
            if (ShowGrid)
            {
                // The result is materialized, so later changes to the wells do not alter the
                // returned list.
                wells = Plates.SelectMany(p => p.Wells).Where(w => w.Sample != null && w.Sample.Id == sampleId).ToList();
            }
            else
            {
                wells = Cuvettes.Wells.Where(w => w.Sample != null && w.Sample.Id == sampleId).ToList();
            }

            return wells;
        }

        /// <summary>
        /// Updates the samples.
        /// </summary>
        /// <param name="samples">The samples.</param>
        internal void UpdateSamples(IList<SessionModule.Layout.Model.Sample> samples)
        {
            // A null list throws, while an empty list is a no-op.
            if (samples == null)
            {
                throw new ArgumentNullException("samples");
            }

            // if no samples, no need to check
            if (samples.Count == 0)
            {
                return;
            }

            // The update goes ahead only if at least one incoming sample differs from its manager
            // counterpart; a sample the manager does not know counts as different.
            bool noChange = !samples.Any(s =>
            {
                Domain.Sample domSample = _manager.GetSample(s.Id);
                if (domSample == null)
                {
                    return true;
                }

                // Concentration and unit are compared only for standard types and dilution only
                // for Unknown; for example, an Unknown sample with a new concentration but the
                // same dilution counts as unchanged.
                if (s.Name != domSample.Name ||
                    s.SampleType != domSample.SampleType ||
                    ((s.SampleType == Platform.Domain.SampleType.DefaultStandard ||
                      s.SampleType == Platform.Domain.SampleType.Standard) &&
                     (s.Concentration != domSample.Concentration || s.Unit != domSample.Unit)) ||
                     (s.SampleType == Platform.Domain.SampleType.Unknown && s.Dilution != domSample.Dilution)  ||
                    s.SampleGroups.Count != domSample.Groups.Count ||
                    s.SampleGroups.Any(g => domSample.Groups.Count(dG => g.Id == dG.Id) == 0))
                {
                    return true;
                }

                return false;
            });

            // When nothing differs, no manager update and no undo entry are made.
            if (noChange)
            {
                return;
            }

            // Only grid mode records an undo package here; cuvette mode hands the samples to the
            // cuvettes view model.
            if (ShowGrid)
            {
                // Snapshot taken before the manager changes, so the undo action can restore it.
                LayoutManagerState state = _manager.GetState();

                // Samples are mapped to domain objects and written to the manager before the plate
                // view models are updated, so each plate sees the new samples.
                IList<Domain.Sample> domainSamples = ModelMapper.Map<SessionModule.Layout.Model.Sample, Domain.Sample>(samples);
                _manager.UpdateSamples(domainSamples, false);

                // Remembers, per plate, which wells each plate reported as affected, for building
                // the refresh actions.
                var plateDict = new Dictionary<PlateViewModel, IList<WellViewModel>>();
                foreach (PlateViewModel plateVm in Plates)
                {
                    IList<WellViewModel> wellVms = plateVm.UpdateSamples(samples, false);
                    plateDict.Add(plateVm, wellVms);
                }

                // The second snapshot pairs with the first to form the state-change action.
                LayoutManagerState newState = _manager.GetState();
                UndoRedoAction stateChange = _undoManager.CreateStateChangeAction(newState, state, _manager);
                var package = new UndoRedoActionPackage();
                package.AddAction(stateChange);

                foreach (var plateDictUnit in plateDict)
                {
                    var plateVm = plateDictUnit.Key;
                    var wellVms = plateDictUnit.Value;
                    // Only wells that have data contribute their ids; the list is captured now and
                    // reused on every undo and redo.
                    var updateWellIds = wellVms.Where(w => w.HasData).Select(w => w.Well.Id).ToList();

                    // Undo and redo both just refresh the same wells, because the manager state
                    // itself is restored by the state-change action in the package.
                    var newSampleChange = new UndoRedoAction
                    {
                        Execute = () => { RefreshSampleUpdates(plateVm.PlateId, updateWellIds); },
                        UnExecute = () => { RefreshSampleUpdates(plateVm.PlateId, updateWellIds); }
                    };

                    // Executed once now so the images reflect the update before the package is
                    // recorded.
                    newSampleChange.Execute();
                    package.AddAction(newSampleChange);
                }

                // Adding the package raises UndoAdded, which sets HasChanges.
                _undoManager.AddUndo(package);
            }
            else
            {
                // Cuvette-mode sample updates go through the cuvettes view model without an undo
                // package.
                Cuvettes.UpdateSamples(samples, true);
            }
        }

        /// <summary>
        /// Refreshs the sample updates. Updates the images after sample assignment.
        /// </summary>
        /// <param name="plateId">The plate id.</param>
        /// <param name="updatedWellIds">The updated well ids.</param>
        /// <exception cref="System.ArgumentException">Invalid plate id. - plateId</exception>
        /// <exception cref="System.ArgumentNullException">invalid updated well id. - updatedWellIds</exception>
        internal void RefreshSampleUpdates(Guid plateId, IList<Guid> updatedWellIds)
        {
            if (plateId == Guid.Empty)
            {
                throw new ArgumentException("Invalid plate id.", "plateId");
            }

            if (updatedWellIds == null)
            {
                throw new ArgumentNullException("updatedWellIds");
            }

            // Plates are matched on PlateId here, whereas UpdateWells and GetPlate match on
            // Plate.Id.
            PlateViewModel plateViewModel = Plates.SingleOrDefault(p => p.PlateId == plateId);

            if (plateViewModel != null)
            {
                plateViewModel.RefreshSampleUpdates(updatedWellIds);
            }
        }

        /// <summary>
        /// Gets the wells.
        /// </summary>
        /// <param name="changedWellsIds">The changed wells ids.</param>
        /// <returns>
        /// List of wells.
        /// </returns>
        internal IList<WellViewModel> GetWells(List<Guid> changedWellsIds)
        {
            // Wells without a domain well are skipped; the result is a new list.
            if (ShowGrid)
            {
                return Plates.SelectMany(p => p.Wells).Where(w => w.Well != null && changedWellsIds.Contains(w.Well.Id)).ToList();
            }

            return Cuvettes.Wells.Where(w => w.Well != null && changedWellsIds.Contains(w.Well.Id)).ToList();
        }

        /// <summary>
        /// Updates the size of the selection.
        /// </summary>
        /// <param name="selectionSize">Size of the selection.</param>
        /// <exception cref="System.ArgumentException">Invalid selection size. - selectionSize</exception>
        internal void UpdateSelectionSize(Size selectionSize)
        {
            // Both dimensions must be non-zero, otherwise an ArgumentException is thrown.
            if (selectionSize.Width == 0 || selectionSize.Height == 0)
            {
                throw new ArgumentException("Invalid selection size.", "selectionSize");
            }

            // In grid mode every plate gets the size; in cuvette mode the cuvettes get it only if
            // they exist.
            if (ShowGrid)
            {
                Plates.ForEach(p => p.UpdateSelectionSize(selectionSize));
            }
            else if (Cuvettes != null)
            {
                Cuvettes.UpdateSelectionSize(selectionSize);
            }
        }

        /// <summary>
        /// Updates the replicate information.
        /// </summary>
        /// <param name="replicates">The replicates.</param>
        /// <exception cref="System.ArgumentNullException">replicates</exception>
        internal void UpdateReplicateInformation(ReplicatesViewModel replicates)
        {
            if (replicates == null)
            {
                throw new ArgumentNullException("replicates");
            }

            // The argument is only null-checked; each plate or the cuvettes refresh their
            // replicate information themselves.
            if (ShowGrid)
            {
                Plates.ForEach(p => p.UpdateReplicateInformation());
            }
            else if (Cuvettes != null)
            {
                Cuvettes.UpdateReplicateInformation();
            }
        }

        /// <summary>
        /// Copies the selection.
        /// </summary>
        internal void CopySelection()
        {
            // A copy is refused while the clipboard still holds content or the layout is locked.
            if (Clipboard.HasContent || IsLocked)
            {
                return;
            }

            PlateLayoutWellSelectorViewModelBase selector;

            if (!ShowGrid)
            {
                selector = Cuvettes;
            }
            else
            {
                // SingleOrDefault expects at most one plate with selected wells;
                // Selector_SelectionChanged clears other plates' selections to keep it that way.
                selector = Plates.SingleOrDefault(p => p.SelectedWells.Any());
            }

            // The copy is only executed when the chosen selector actually has selected items.
            if (selector != null && selector.SelectedItems.Any())
            {
                Clipboard.CopyCommand.Execute(selector);
            }
        }

        /// <summary>
        /// Cuts the selection.
        /// </summary>
        internal void CutSelection()
        {
            // Same rule as copy: no cut while the clipboard is full or the layout is locked.
            if (Clipboard.HasContent || IsLocked)
            {
                return;
            }

            PlateLayoutWellSelectorViewModelBase selector;

            if (!ShowGrid)
            {
                selector = Cuvettes;
            }
            else
            {
                selector = Plates.SingleOrDefault(p => p.SelectedWells.Any());
            }

            if (selector != null && selector.SelectedItems.Any())
            {
                Clipboard.CutCommand.Execute(selector);
            }
        }

        /// <summary>
        /// Clears the selection.
        /// </summary>
        internal void ClearSelection()
        {
            if (IsLocked)
            {
                return;
            }

            PlateLayoutWellSelectorViewModelBase selector;

            if (!ShowGrid)
            {
                selector = Cuvettes;
            }
            else
            {
                selector = Plates.SingleOrDefault(p => p.SelectedWells.Any());
            }

            // Runs the selector's own clear command, which handles removal of the selected
            // content.
            if (selector != null && selector.SelectedItems.Any())
            {
                selector.ClearSelectionCommand.Execute(null);
            }
        }

        /// <summary>
        /// Edits the selection.
        /// </summary>
        internal void EditSelection()
        {
            if (IsLocked)
            {
                return;
            }

            PlateLayoutWellSelectorViewModelBase selector;

            if (!ShowGrid)
            {
                selector = Cuvettes;
            }
            else
            {
                selector = Plates.SingleOrDefault(p => p.SelectedWells.Any());
            }

            if (selector != null && selector.SelectedItems.Any())
            {
                // Opens sample editing through the selector's command, for the same selector the
                // other actions pick.
                selector.EditSamplesCommand.Execute(null);
            }
        }

        /// <summary>
        /// Undo the last modification done by the user.
        /// </summary>
        internal void Undo()
        {
            if (IsLocked)
            {
                return;
            }

            // Undo and redo are skipped while locked or when the history has nothing to replay.
            if (_undoManager.HasUndos)
            {
                _undoManager.Undo();
            }
        }

        /// <summary>
        /// Redo the last undone modification done by the user.
        /// </summary>
        internal void Redo()
        {
            if (IsLocked)
            {
                return;
            }

            if (_undoManager.HasRedos)
            {
                _undoManager.Redo();
            }
        }

        /// <summary>
        /// Selects all samples.
        /// </summary>
        internal void SelectAllSamples()
        {
            if (IsLocked)
            {
                return;
            }

            PlateLayoutWellSelectorViewModelBase selector;

            if (!ShowGrid)
            {
                selector = Cuvettes;
            }
            else
            {
                selector = Plates.SingleOrDefault(p => p.SelectedWells.Any());
            }

            // Cuvette mode always selects all samples, while grid mode needs a plate that already
            // has a selection.
            if (selector != null && (!ShowGrid || selector.SelectedItems.Any()))
            {
                selector.SelectAllSamples();
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Clears the content.
        /// </summary>
        protected internal void ClearContent()
        {
            // Runs only when some well or cuvette holds a sample; an empty layout shows no
            // question and records no undo step.
            if (Plates.Any(p => p.Wells.Any(w => w.HasSample)) ||
                Cuvettes != null && Cuvettes.Cuvettes.Any(c => c.HasSample))
            {
                // The confirmation text is chosen by the manager's current template type;
                // answering No leaves everything unchanged.
                if (ValidationHelper.ShowMessageBoxQuestion(_manager.CurrentTemplate.Type != PlateTemplateType.Cuvette ?
                        SessionModule.Resources.SessionModule.RemoveAllSamplesConfirmationPlates : SessionModule.Resources.SessionModule.RemoveAllSamplesConfirmationCuvettes,
                    SessionModule.Resources.SessionModule.ClearAll,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }

                // Snapshot before deletion, so the undo package can restore the samples.
                LayoutManagerState state = _manager.GetState();

                // replicate group id list of <PlateID,Replicate List>
                var changeDict = new Dictionary<Guid, IEnumerable<WellViewModel>>();

                if (ShowGrid)
                {
                    // Plate view models indexed by id; each plate reported by DeleteAllSamples
                    // must have a view model here or the lookup throws.
                    var plateDix = Plates.ToDictionary(p => p.PlateId);
                    // DeleteAllSamples returns coordinates of the changed wells, grouped here by
                    // plate.
                    _manager.DeleteAllSamples().GroupBy(c => c.PlateId).ForEach(g =>
                    {
                        PlateViewModel plateVm = plateDix[g.Key];

                        // Wells that have data are indexed by (Column, Row), so a returned
                        // coordinate with X 3 and Y 1 maps to the well at column 3, row 1.
                        var wellDix = plateVm.Wells.Where(w => w.HasData).ToDictionary(w => new WellCoordinate(w.Column, w.Row));
                        // The Select is lazy; it is run when changeIdDix is built below and again
                        // each time Cuvettes.UpdateWells enumerates it.
                        changeDict.Add(g.Key,g.Select(l => wellDix[new WellCoordinate(l.X, l.Y)]));
                    });
                }
                else
                {
                    // Each cuvette with a sample loses the replicate at its only coordinate, (0,
                    // 0), and the cuvette itself serves as the changed well.
                    List<CuvetteViewModel> cuvettes = Cuvettes.Cuvettes.Where(c => c.HasSample).ToList();
                    cuvettes.ForEach(c => { _manager.DeleteReplicate(new WellCoordinateEx(c.Plate.Id,0,0)); });
                    changeDict = cuvettes.ToDictionary(c => c.Plate.Id, c => (IEnumerable<WellViewModel>)new List<WellViewModel> { c });
                }


                // The second snapshot pairs with the first to form the state-change action.
                LayoutManagerState newState = _manager.GetState();
                UndoRedoAction stateChange = _undoManager.CreateStateChangeAction(newState, state, _manager);
                var package = new UndoRedoActionPackage();
                package.AddAction(stateChange);
                // The mode is captured now, so undo and redo refresh the same kind of view even if
                // the template later changes.
                var updatePlates = ShowGrid;
                // Well ids are captured once; wells without data at this point contribute
                // Guid.Empty.
                var changeIdDix = changeDict.ToDictionary(i => i.Key, i => i.Value.Select(w => w.HasData ? w.Well.Id : Guid.Empty).ToList());

                // The forward action also empties the clipboard, which may refer to samples that
                // were just removed.
                Action doClearContent = () =>
                {
                    Clipboard.Clear();
                    if (updatePlates)
                    {
                        changeDict.Keys.ForEach(k => UpdateWells(k, changeIdDix[k]));
                    }
                    else
                    {
                        Cuvettes.UpdateWells(changeDict.Values.SelectMany(v => v).ToArray());
                    }
                };

                // Undo only refreshes the wells; the samples come back through the state-change
                // action.
                Action undoContentChange = () =>
                {
                    if (updatePlates)
                    {
                        changeDict.Keys.ForEach(k => UpdateWells(k, changeIdDix[k]));
                    }
                    else
                    {
                        Cuvettes.UpdateWells(changeDict.Values.SelectMany(v => v).ToArray());
                    }
                };


                var newSampleChange = new UndoRedoAction
                {
                    Execute = doClearContent,
                    UnExecute = undoContentChange
                };

                // Executed once now so the view shows the cleared wells before the package is
                // recorded.
                newSampleChange.Execute();
                package.AddAction(newSampleChange);

                _undoManager.AddUndo(package);
            }
        }


		#endregion

        #region Methods

        /// <summary>
        /// Called when theme changed.
        /// </summary>
        /// <param name="theme">The theme.</param>
        protected override void OnThemeChanged(string theme)
        {
            base.OnThemeChanged(theme);

            // Sample colors depend on the theme, so every well or cuvette, plus the pipet content,
            // re-raises its color.
            if (ShowGrid)
            {
                Plates.SelectMany(p => p.Wells).ForEach(w => w.NotifySampleColor());
            }
            else if (Cuvettes != null)
            {
                Cuvettes.Cuvettes.ForEach(c => c.NotifySampleColor());
            }

            PipetContent.NotifySampleColors();
        }

        /// <summary>
        /// Gets the max plate count.
        /// </summary>
        /// <returns>The max plate count.</returns>
        protected int GetMaxPlateCount()
        {
            // Example: a 384-well template or no selected template gives 5, a 96-well template
            // gives 10.
            return PlateTemplates.SelectedPlateTemplate != null && PlateTemplates.SelectedPlateTemplate.WellCount <= 96 ? 10 : 5;
        }

        /// <summary>
        /// Keys the pressed.
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected void KeyPressed(object param)
        {
            // The parameter must be a KeyPressParameter, otherwise the cast throws
            // InvalidCastException.
            var keyPressInfo = (KeyPressParameter)param;

            // Forward Key Press Info to Child.
            if (Plates != null)
            {
                // Each plate and the cuvettes get the key press, and each decides whether it
                // applies.
                Plates.ForEach(p => p.KeyPressUpdate(keyPressInfo));
            }

            if (Cuvettes != null)
            {
                Cuvettes.KeyPressUpdate(keyPressInfo);
            }
        }

        /// <summary>
        /// Adds a new Plate to the Viewmodel. 
        /// A new plate is only added if the currently selected plate_template matches the original plate_template (redo support)
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected void AddPlate(object param = null)
        {
            // The plate is requested with an empty name, Guid.Empty and -1; the manager chooses
            // its defaults.
            string name = string.Empty;
            PlateTemplate pt = _manager.CurrentTemplate;

            if (!Equals(pt.Id, _manager.CurrentTemplate.Id))
            {
                ValidationHelper.ShowMessageBox(SessionModule.Resources.SessionModule.InvalidAddPlatePlateTemplateRedo, SessionModule.Resources.SessionModule.AddPlate, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            int maxPlates = GetMaxPlateCount();
            // The count limit uses the manager's plates rather than the view's list and does not
            // apply to cuvette templates.
            if (pt.Type != PlateTemplateType.Cuvette && _manager.Plates.Count() >= maxPlates)
            {
                ValidationHelper.ShowMessageBox(string.Format(CultureInfo.CurrentCulture, SessionModule.Resources.SessionModule.PlateCountValidationMessage, maxPlates), SessionModule.Resources.SessionModule.AddPlate, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The manager decides whether the add is valid; a refusal is shown as a message and
            // leaves the state unchanged.
            if (_manager.CanAddPlate(name, Guid.Empty, -1))
            {
                // The add is wrapped between two snapshots so the state-change action can undo it.
                LayoutManagerState state = _manager.GetState();
                _manager.AddPlate(name, Guid.Empty, -1);
                LayoutManagerState newState = _manager.GetState();
                UndoRedoAction stateChange = UndoManager.CreateStateChangeAction(newState, state, _manager);
                var package = new UndoRedoActionPackage();
                package.AddAction(stateChange);

                // Redo creates view models for manager plates not shown yet, and undo removes view
                // models whose plate is gone from the manager.
                var newSampleChange = new UndoRedoAction
                {
                    Execute = UpdateAddedPlates,
                    UnExecute = UpdateRemovedPlates
                };

                // Run once now to show the new plate before recording the package.
                newSampleChange.Execute();
                package.AddAction(newSampleChange);

                UndoManager.AddUndo(package);
            }
            else
            {
                DXMessageBox.Show(SessionModule.Resources.SessionModule.PlateCannotBeAdded, SessionModule.Resources.SessionModule.AddPlate, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Removes the plate.
        /// </summary>
        /// <param name="param">The parameter.</param>
        protected void RemovePlate(object param)
        {
            // Anything other than a PlateViewModel is ignored.
            var plateVm = param as PlateViewModel;
            if (plateVm != null)
            {
                Guid plateId = plateVm.Plate.Id;

                // Confirmation is asked only when the plate holds content; an empty plate is
                // removed without a question.
                if (!_manager.GetPlate(plateId).IsEmpty() &&
                    ValidationHelper.ShowMessageBoxQuestion(SessionModule.Resources.SessionModule.RemovePlateWithSamplesQuestion,
                        SessionModule.Resources.SessionModule.RemovePlate,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                LayoutManagerState state = _manager.GetState();
                // Computed before deletion, because afterwards the manager's plate list no longer
                // shows whether this was the only plate.
                bool isLast = _manager.Plates.Count() == 1 && _manager.Plates.First().Id == plateId;
                IEnumerable<WellCoordinateEx> changedWells;
                // DeletePlate reports through changedWells the wells on other plates that it
                // altered; false means nothing was deleted.
                if (_manager.DeletePlate(plateId, out changedWells))
                {
                    LayoutManagerState newState = _manager.GetState();
                    UndoRedoAction stateChange = UndoManager.CreateStateChangeAction(newState, state, _manager);
                    var package = new UndoRedoActionPackage();
                    package.AddAction(stateChange);

                    var newSampleChange = new UndoRedoAction
                    {
                        Execute = () =>
                        {
                            // Clipboard entries from the removed plate's wells are dropped before
                            // its view model is disposed.
                            Clipboard.RemoveWells(plateVm.Wells);
                            UpdateRemovedPlates();
                            // When the last plate was deleted, view models are also created for
                            // any manager plates not shown yet, so the view is never left without
                            // the plates the manager holds.
                            if (isLast)
                            {
                                UpdateAddedPlates();
                            }
                        },
                        UnExecute = () =>
                        {
                            // Undo first recreates the view model for the restored plate, then,
                            // for the last-plate case, removes the view model of the plate that
                            // was shown in its place.
                            UpdateAddedPlates();
                            if (isLast)
                            {
                                UpdateRemovedPlates();
                            }
                        }
                    };

                    newSampleChange.Execute();
                    package.AddAction(newSampleChange);

                    // Each plate with changed wells gets its own refresh action, built from the
                    // well ids that resolve now.
                    foreach (var plateChanges in changedWells.GroupBy(c => c.PlateId))
                    {
                        // Coordinates with no matching well in the manager are dropped.
                        var wellIds = plateChanges.Select(c => _manager.GetWell(plateChanges.Key, new WellCoordinate(c.X, c.Y))).Where(w => w != null).Select(w => w.Id).ToList();
                        var newWellChange = new UndoRedoAction
                        {
                            Execute = () =>
                            {
                                UpdateWells(plateChanges.Key, wellIds);
                            },
                            UnExecute = () =>
                            {
                                UpdateWells(plateChanges.Key, wellIds);
                            }
                        };

                        // Run once now so the other plates show the change before the package is
                        // recorded.
                        newWellChange.Execute();
                        package.AddAction(newWellChange);
                    }

                    UndoManager.AddUndo(package);
                }
                else
                {
                    // Shown when the manager refuses to delete the plate.
                    DXMessageBox.Show(SessionModule.Resources.SessionModule.RemovePlateNotValid, SessionModule.Resources.SessionModule.RemovePlate, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Sets the plates.
        /// </summary>
        protected void SetPlates()
        {
            // Clears the old plate view models and drops the cuvettes (the setter disposes them)
            // before building one view model per manager plate.
            ClearPlateList();

            Cuvettes = null;
            // The replicate size is read once and applied to each new plate.
            Size size = PipetContent.Replicates.GetSize();

            // Crate the plates.
            foreach (Domain.Plate plate in _manager.Plates)
            {
                var plateModel = ModelMapper.Map<Domain.Plate, SessionModule.Layout.Model.Plate>(plate);
                PlateViewModel plateViewModel = PlateViewModel.Create(_eventAggregator,
                    _manager.CurrentTemplate.Type,
                    _manager,
                    plateModel,
                    PipetContent.SampleGroups,
                    Clipboard,
                    UndoManager,
                    PipetContent,
                    this,
                    ViewId);

                // Each plate shares the one selection handler, which clears other plates when this
                // one is selected.
                plateViewModel.SelectionChanged += Selector_SelectionChanged;

                // A size of 1 by 1 is the default and is not pushed to the plates.
                if (size.Width > 1 || size.Height > 1)
                {
                    plateViewModel.UpdateSelectionSize(size);
                }

                // Replicate information is refreshed here only when specific blanks are in use,
                // unlike UpdateAddedPlates, which always refreshes it.
                if (PipetContent.Replicates.UseSpesificBlank)
                {
                    plateViewModel.UpdateReplicateInformation();
                }

                // Plates are appended in the manager's order, and a single Plates notification
                // follows the loop.
                _plateList.Add(plateViewModel);
            }

            OnPropertyChanged(() => Plates);
        }

        /// <summary>
        /// Sets the cuvettes.
        /// </summary>
        protected void SetCuvettes()
        {
            ClearPlateList();
            // The setter hooks SelectionChanged and raises Cuvettes; the Plates notification lets
            // the grid view clear.
            Cuvettes = new CuvettesViewModel(_eventAggregator, ViewId, _manager, _pipetContent.SampleGroups, _clipboard, _undoManager, _pipetContent, this);
            OnPropertyChanged(() => Plates);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The _disposed guard makes a second call skip the child cleanup, while base.Dispose
            // still runs every time.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Listeners are removed first so disposing children cannot call back into this
                    // instance.
                    UnregisterListeners();
                    PipetContent.Dispose();
                    Clipboard.Dispose();
                    // The ribbon is removed from the UI before it is disposed.
                    Ribbon.Remove();
                    Ribbon.Dispose();
                    PlateTemplates.Dispose();

                    if (Cuvettes != null)
                    {
                        Cuvettes.Dispose();
                    }

                    UndoManager.Dispose();
                    // Plate view models are unhooked and disposed last.
                    ClearPlateList();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the removed plates.
        /// </summary>
        private void UpdateRemovedPlates()
        {
            // The event parameter is built from the manager's session before any view model is
            // removed.
            var eventParameter = new PlatesChangedEventParameter(_manager.GetSession().PlateLayout, ViewId);

            bool publish = false;

            // Grid and cuvette view models are compared against the manager through
            // IPlateViewModel.PlateId.
            var vmPlates = ShowGrid ? Plates.ToList<IPlateViewModel>() : Cuvettes.Cuvettes.ToList<IPlateViewModel>();
            // Manager plates indexed by id; any view model whose id is missing here is removed.
            var plateDix = _manager.Plates.ToDictionary(p => p.Id);
            foreach (IPlateViewModel plateVm in vmPlates)
            {
                Guid plateId = plateVm.PlateId;

                if (!plateDix.ContainsKey(plateId))
                {
                    if (ShowGrid)
                    {
                        var plateViewModel = (PlateViewModel)plateVm;
                        // Unhooked and disposed before removal, so a removed plate cannot raise
                        // selection changes.
                        plateViewModel.SelectionChanged -= Selector_SelectionChanged;
                        plateViewModel.Dispose();
                        Plates.Remove(plateViewModel);
                    }
                    else
                    {
                        if (Cuvettes == null)
                        {
                            throw new InvalidOperationException("Cuvettes are missing.");
                        }

                        // After removing a cuvette the replicate template width follows the new
                        // cuvette count.
                        Cuvettes.RemoveCuvette(plateVm as CuvetteViewModel);
                        PipetContent.Replicates.UpdateTemplateSize(Cuvettes.Cuvettes.Count, 1);
                    }

                    publish = true;
                }
            }

            // PlatesChangedEvent is published once, and only if something was removed.
            if (publish)
            {
                _eventAggregator.GetEvent<PlatesChangedEvent>().Publish(eventParameter);
                PipetContent.NotifySamplesChanged();
            }
        }

        /// <summary>
        /// Updates the added plates.
        /// </summary>
        private void UpdateAddedPlates()
        {
            bool publish = false;
            // Built before any plate is added, from the manager's current session layout.
            var eventParameter = new PlatesChangedEventParameter(_manager.GetSession().PlateLayout, ViewId);
            // Existing view models indexed by id so only manager plates without one get a new view
            // model.
            var plateDix = Plates.ToDictionary(p => p.PlateId);
            // Outside cuvette mode an empty dictionary stands in, because there may be no cuvettes
            // view model.
            var cuvetteDix = Cuvettes != null ? Cuvettes.Cuvettes.ToDictionary(c => c.PlateId) : new Dictionary<Guid, CuvetteViewModel>();
            foreach (Domain.Plate plate in _manager.Plates)
            {
                Guid plateId = plate.Id;

                if (ShowGrid)
                {
                    // A new plate is mapped from the manager and set up like in SetPlates, except
                    // that replicate information is always refreshed.
                    if (!plateDix.ContainsKey(plateId))
                    {
                        var plateModel = ModelMapper.Map<Domain.Plate, SessionModule.Layout.Model.Plate>(_manager.GetPlate(plateId));

                        PlateViewModel plateViewModel = PlateViewModel.Create(_eventAggregator,
                            _manager.CurrentTemplate.Type,
                            _manager,
                            plateModel,
                            PipetContent.SampleGroups,
                            Clipboard,
                            UndoManager,
                            PipetContent,
                            this,
                            ViewId);

                        plateViewModel.SelectionChanged += Selector_SelectionChanged;

                        Size size = PipetContent.Replicates.GetSize();
                        if (size.Width > 1 || size.Height > 1)
                        {
                            plateViewModel.UpdateSelectionSize(size);
                        }

                        plateViewModel.UpdateReplicateInformation();
                        // PlateNumber is used as a list index, so it must lie between 0 and the
                        // current plate count; for example, with two plates shown, number 1
                        // inserts between them.
                        Plates.Insert(plateModel.PlateNumber, plateViewModel);
                        plateDix.Add(plateId, plateViewModel);
                        publish = true;
                    }
                }
                else
                {
                    if (Cuvettes == null)
                    {
                        throw new InvalidOperationException("Cuvettes are missing.");
                    }

                    // Missing cuvettes are added, the plate list is emptied, and the replicate
                    // template width follows the cuvette count.
                    if (!cuvetteDix.ContainsKey(plateId))
                    {
                        CuvetteViewModel cuvetteVm = Cuvettes.AddCuvette(plateId);
                        Plates.Clear();
                        PipetContent.Replicates.UpdateTemplateSize(Cuvettes.Cuvettes.Count, 1);
                        cuvetteDix.Add(plateId, cuvetteVm);
                        publish = true;
                    }
                }
            }

            // Subscribers and pipet content are notified once, only if something was added.
            if (publish)
            {
                _eventAggregator.GetEvent<PlatesChangedEvent>().Publish(eventParameter);
                PipetContent.NotifySamplesChanged();
            }
        }

        /// <summary>
        /// Determines whether this instance can remove plate.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns> true if this instance can remove plate; otherwise, false.</returns>
        private bool CanRemovePlate(object param)
        {
            // Removal depends only on executed mode, not on the lock state or the plate count.
            return !_manager.IsExecutedMode;
        }

        /// <summary>
        /// Registers to listeners.
        /// </summary>
        private void RegisterListeners()
        {
            // Cuvettes normally do not exist yet at construction, so the Cuvettes setter hooks
            // them later.
            Clipboard.PropertyChanged += Clipboard_PropertyChanged;

            if (Cuvettes != null)
            {
                Cuvettes.SelectionChanged += Selector_SelectionChanged;
            }

            // The same handler covers undo and redo, because both can change selected wells'
            // contents.
            UndoManager.UndoExecuted += UndoManager_UndoOrRedoExecuted;
            UndoManager.RedoExecuted += UndoManager_UndoOrRedoExecuted;
            UndoManager.UndoAdded += UndoManager_UndoAdded;
        }

        /// <summary>
        /// Unregisters to listeners.
        /// </summary>
        private void UnregisterListeners()
        {
            // Mirrors RegisterListeners so Dispose leaves no subscriptions on the children.
            Clipboard.PropertyChanged -= Clipboard_PropertyChanged;

            if (Cuvettes != null)
            {
                Cuvettes.SelectionChanged -= Selector_SelectionChanged;
            }

            UndoManager.UndoExecuted -= UndoManager_UndoOrRedoExecuted;
            UndoManager.RedoExecuted -= UndoManager_UndoOrRedoExecuted;
            UndoManager.UndoAdded -= UndoManager_UndoAdded;
        }

        /// <summary>
        /// Called when [undo manager undo or redo executed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void UndoManager_UndoOrRedoExecuted(object sender, EventArgs e)
        {
            // An executed undo or redo changes samples under the current selection, so the
            // content-based selection flags are raised again.
            HasChanges = true;
            OnPropertyChanged(() => HasSelectionContent);
            OnPropertyChanged(() => HasSelectionContentWithoutSpesificBlank);
        }

        /// <summary>
        /// Called when [undo manager undo added].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void UndoManager_UndoAdded(object sender, EventArgs e)
        {
            // Recording a new undo step marks the layout as changed.
            HasChanges = true;
        }

        /// <summary>
        /// Selectors the selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting on one plate clears every other plate that has selected wells, so Copy,
            // Cut and the other actions find at most one selected plate.
            if (Plates != null && Plates.Any())
            {
                // Clear the selections of the other plates
                foreach (PlateViewModel plateViewModel in Plates)
                {
                    // Plates are identified by comparing their Identifier with the sender's
                    // SelectorIdentifier from the event arguments.
                    if (plateViewModel.Identifier != e.SelectorIdentifier &&
                        plateViewModel.SelectedWells.Any())
                    {
                        plateViewModel.ClearSelection();
                    }
                }
            }

            // All three selection flags are raised for bindings, including for cuvette selections.
            OnPropertyChanged(() => HasSelection);
            OnPropertyChanged(() => HasSelectionContent);
            OnPropertyChanged(() => HasSelectionContentWithoutSpesificBlank);
        }

        /// <summary>
        /// Clipboards the property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Clipboard_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a HasContent change flips the two panel visibility properties; other clipboard
            // properties are ignored.
            if (args.PropertyName == PropertyHelper.GetPropertyName(() => Clipboard.HasContent))
            {
                OnPropertyChanged(() => IsClipboardVisible);
                OnPropertyChanged(() => IsPipetContentVisible);
            }
        }

        /// <summary>
        /// Clears the plate list.
        /// </summary>
        private void ClearPlateList()
        {
            if (Plates != null)
            {
                // Each view model is unhooked and disposed before the list is cleared, so no
                // disposed plate stays subscribed.
                foreach (PlateViewModel vm in Plates)
                {
                    vm.SelectionChanged -= Selector_SelectionChanged;
                    vm.Dispose();
                }

                // The collection instance is kept and only emptied, so bindings to Plates remain
                // valid.
                Plates.Clear();
            }
        }
        #endregion
    }
}
