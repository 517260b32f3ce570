namespace Brimerel.MIP.UI.SessionModule.Result
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    using Microsoft.Practices.Prism.Events;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Filters;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
    using Brimerel.MIP.UI.SessionModule.General;
    using Brimerel.MIP.UI.SessionModule.Protocol;
    using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Resources;
    using Brimerel.MIP.UI.SessionModule.Result.Models;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Summary;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

    using Convert = System.Convert;

        /// <summary>
    /// Manages the process of building the session result tree
    /// </summary>
        public class ResultTreeManager : TreeManager<ResultsRootViewModel>
        {
            #region Fields

            // Holds the per step-type associated result view-model creator-class type
        private readonly Dictionary<StepType, Type> _protocolStepTypeResultMap = new Dictionary<StepType, Type>
                                                                                     {
                                                                                         {
                                                                                             StepType.PhotometricFilterMeasurement
                                                                                             , typeof(
                                                                                                 PhotometricFilterResultViewModel
                                                                                                 )
                                                                                         },
                                                                                         {
                                                                                             StepType.PhotometricMultiWavelengthMeasurement
                                                                                             , typeof(
                                                                                                 PhotometricMultiWavelengthResultViewModel
                                                                                                 )
                                                                                         },
                                                                                         {
                                                                                             StepType.PhotometricSpectrumMeasurement
                                                                                             , typeof(
                                                                                                 PhotometricSpectrumResultViewModel
                                                                                                 )
                                                                                         },
                                                                                         {
                                                                                             StepType.FluorometricMeasurement
                                                                               , typeof(ProtocolStepResultViewModelDefault)
                                                                               },
                                                                              { StepType.FluorometricSpectrumMeasurement, typeof(ProtocolStepResultViewModelDefault) },
                                                                              { StepType.TResolvedFluorescenceSpectrum, typeof(ProtocolStepResultViewModelDefault) },
                                                                              { StepType.TResolvedFluorescenceEndpointMeasurementWithReference, typeof(ProtocolStepResultViewModelDefault) },

                                                                      {
                                                                                             StepType.TimeResolvedFluorometricsMeasurement
                                                                                             , typeof(
                                                                                                 ProtocolStepResultViewModelDefault
                                                                                                 )
                                                                                         },
                                                                                       {
                                                                                             StepType.FluorometricFastMeasurement
                                                                                             , typeof(
                                                                                                 ProtocolStepResultViewModelDefault
                                                                                                 )
                                                                                         },
                                                                      {
                                                                                             StepType.LumimetricMeasurement
                                                                                             , typeof(
                                                                                                 ProtocolStepResultViewModelDefault
                                                                                                 )
                                                                                         },
                                                                      {
                                                                                              StepType.LumimetricSpectrumMeasurement
                                                                                             , typeof(
                                                                                                 ProtocolStepResultViewModelDefault
                                                                                                 )
                                                                                         },

                                                                      {
                                                                                             StepType.LumimetricFastMeasurement
                                                                                             , typeof(
                                                                                                 ProtocolStepResultViewModelDefault
                                                                                                 )
                                                                                         },
                                                                      {
                                                                          StepType.ImagingMeasurement
                                                                        , typeof(ProtocolStepResultViewModelDefault)
                                                                        },
                                                                      {
                                                                          StepType.DispenseMeasurement
                                                                        , typeof(DispenseResultViewModel)
                                                                        },                                                                      {
                                                                          StepType.AbsorbanceDualMeasurement
                                                                        , typeof(ProtocolStepResultViewModelDefault)
                                                                        },
                                                                      {
                                                                          StepType.GlowMeasurement
                                                                        , typeof(ProtocolStepResultViewModelDefault)
                                                                        }
                                                                  };

            // Holds the per result step-type associated result view-model type
        private readonly Dictionary<StepType, Type> _resultStepTypeResultMap = new Dictionary<StepType, Type>
                                                                      {
                                                                          { StepType.AverageSDCV, typeof(AverageSDCVStepViewModel) },
                                                                          { StepType.SpectralModificationStep, typeof(ResultStepDefaultViewModel) },
                                                                          { StepType.CustomFormula, typeof(CustomFormulaStepViewModel) },
                                                                          { StepType.Normalization, typeof(NormalizationStepViewModel) },
                                                                          { StepType.DilutionCorrection, typeof(DilutionCorrectionStepViewModel) },
                                                                          { StepType.Threshold, typeof(ResultStepDefaultViewModel) },
                                                                          { StepType.ClassificationStep, typeof(ClassificationStepViewModel) },
                                                                          { StepType.DoseResponse, typeof(DoseResponseStepViewModel) },
                                                                          { StepType.Scaling, typeof(ResultStepDefaultViewModel) },
                                                                          { StepType.KineticReduction, typeof(KineticReductionViewModel) },
                                                                          { StepType.MergeData, typeof(MergeDataStepViewModel) },
                                                                          { StepType.MultipointReduction, typeof(MultipointReductionViewModel) },
                                                                          { StepType.Transformation, typeof(ResultStepDefaultViewModel) },
                                                                          { StepType.PathlengthCorrection, typeof(PathlengthCorrectionStepViewModel) },
                                                                          { StepType.Ratio, typeof(ResultStepDefaultViewModel) },
                                                                          { StepType.BasicCalculation, typeof(BasicCalculationStepViewModel) },
                                                                          { StepType.QualityControl, typeof(QualityControlStepViewModel) },
                                                                          { StepType.Blanking, typeof(ResultStepDefaultViewModel) },
                                                                          { StepType.ReplicateAverage, typeof(ResultStepDefaultViewModel) },
                                                                          { StepType.SpectralReduction, typeof(SpectralReductionViewModel) },
                                                                          { StepType.CurveFit, typeof(StandardCurveStepViewModel) },
                                                                          { StepType.GraphCurve, typeof(GraphStepViewModel) }
                                                                      };

            #endregion

            #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultTreeManager"/> class.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="sessionFacade">The sessionFacade</param>
        /// <param name="executionFacade">The executionFacade</param>
        /// <param name="eventAggregator">
        /// The event aggregator.
        /// </param>
            /// <param name="protocolTreeManager">
            /// The protocol Tree Manager.
            /// </param>
        /// <param name="summaryTreeManager">
        /// The summary Tree Manager.
        /// </param>
        public ResultTreeManager(Session session, Brimerel.MIP.Platform.Domain.ISessionFacade sessionFacade, IExecutionFacade executionFacade, IEventAggregator eventAggregator, ProtocolTreeManager protocolTreeManager, SummaryTreeManager summaryTreeManager, ISessionExecutor sessionExecutor, Guid viewId, ILayoutManager layoutManager, IAuthorization authorization)
                : base(session, sessionFacade, eventAggregator, viewId)
            {
                // Every handler attached here is detached again in Dispose; keep both lists in
                // step when adding an event.
                this._protocolTreeManager = protocolTreeManager;

                this._protocolTreeManager.NodeAdded += this.OnProtocolStepNodeAdded;
                this._protocolTreeManager.NodeRemoved += this.OnProtocolStepNodeRemoved;
                this._protocolTreeManager.NodeMoved += this.OnProtocolStepNodeMoved;
                this._protocolTreeManager.NodeRenamed += this.OnProtocolStepNodeRenamed;
            this._protocolTreeManager.NodeChanged += this.OnProtocolStepNodeChanged;

            // Downcast to the reader-specific facade, which offers GetProtocolRules and
            // StepRemoveNeedsRecalculation; an InvalidCastException follows if another
            // ISessionFacade is passed.
            this._sessionFacade = (Brimerel.MIP.Reader.Domain.ISessionFacade)sessionFacade;

            LayoutManager = layoutManager;

            // The data provider needs LayoutManager, so the property must be set before this line.
            this._dataProvider = new ResultDataProvider(session, sessionFacade, executionFacade, LayoutManager);

            // The provider raises these three events; they feed OnResultDataLoaded,
            // OnResultsReceived and OnRunLogsReceived.
            this._dataProvider.ResultsLoaded += this.DataProvider_ResultsLoaded;
            this._dataProvider.ResultsReceived += this.DataProvider_ResultsReceived;
            this._dataProvider.RunLogsReceived += this.DataProvider_RunLogsReceived;

            this._sessionExecutor = sessionExecutor;
            this._summaryTreeManager = summaryTreeManager;
            this._authorization = authorization;
        }

            #endregion

            #region Public Events
        #region Event definition
        /// <summary>
        /// This event gets raised whenever a recalculation has been requested
        /// </summary>
        public event EventHandler RecalculationRequestedEvent;
        #endregion
        #endregion

        #region Public Properties

        /// <summary>
        /// Holds a value whether or not an export should be made after result recalculation has finished
        /// </summary>
        public Boolean ExportWhenReady { get; set; }

            /// <summary>
            /// Holds a value whether or not the initial load has been done.
            /// </summary>
        public Boolean InitialLoadReady { get { return this._dataProvider.InitialLoadDone && this._initialLoadDone; } }

            #endregion

            #region Properties

        /// <summary>
        /// Gets or sets the layout manager.
        /// </summary>
        private ILayoutManager LayoutManager
        {
            get; set;
        }

        /// <summary>
            /// Gets or sets the result rules of this protocol.
            /// </summary>
            private IResultRules ResultRules
            {
                get
                {
                    return this._resultRules;
                }

                set
                {
                    this._resultRules = value;
                    // A new rules instance also replaces the result manager, so a rules change
                    // takes effect for adding and deleting steps and for the allowed-step checks.
                    this._resultManager = this.SessionFacade.GetResultManager(this.Session.Protocol, this._resultRules);
                    this._dataProvider.ResultRules = this._resultRules;

                    // Rules can arrive before CreateTree has built the root; then only the manager
                    // and provider are updated, and nodes created later take the rules from
                    // InitializeNode.
                    if (this.RootNode == null)
                    {
                        return;
                    }

                    // Clears the busy flag on the root only; child nodes keep theirs until their
                    // data arrives.
                    this.RootNode.IsBusy = false;

                    // update each result viewmodel
                    foreach (var node in this.RootNode.Children.Flatten().OfType<IResultEntityViewModel>())
                    {
                        node.ResultRules = this._resultRules;
                    }
                }
            }

            #endregion

            #region Public Methods and Operators

        /// <summary>
        /// Called on dispose
        /// </summary>
        public override void Dispose()
            {
                this._dataProvider.ResultsLoaded -= this.DataProvider_ResultsLoaded;
                this._dataProvider.ResultsReceived -= this.DataProvider_ResultsReceived;
                this._dataProvider.RunLogsReceived -= this.DataProvider_RunLogsReceived;

            this._protocolTreeManager.NodeAdded -= this.OnProtocolStepNodeAdded;
            this._protocolTreeManager.NodeRemoved -= this.OnProtocolStepNodeRemoved;
            this._protocolTreeManager.NodeMoved -= this.OnProtocolStepNodeMoved;
            this._protocolTreeManager.NodeRenamed -= this.OnProtocolStepNodeRenamed;
            this._protocolTreeManager.NodeChanged -= this.OnProtocolStepNodeChanged;

            // Handlers are removed from every node, not only the roots, because InitializeNode
            // wires each node regardless of depth.
            this.RootNode.Children.Flatten().ToList().ForEach(x => this.RemoveResultStepEventHandlers(x as IResultEntityViewModel));
            this.RootNode.Children.Clear();
            this.RootNode.Dispose();
            this._dataProvider.Dispose();
            // The ribbon exists only after CreateTree, so Dispose before CreateTree reaches this
            // check with a null ribbon.
            if (_ribbon != null)
            {
                _ribbon.Dispose();
            }
        }

        /// <summary>
        /// Creates the result tree and returns its root node
        /// </summary>
        /// <returns>The root node of the result tree</returns>
        public override ResultsRootViewModel CreateTree()
            {
                // Protocol steps and result steps are merged into one forest here; the recursion
                // below turns each node into a view model.
                var preparedTree = TreeHelper.CreateResultTree(this.Session.Protocol.ProtocolSteps, this.Session.Protocol.ResultSteps);
                this.CreateResultTree(preparedTree.Roots);
                // Marks the next OnSessionUpdated as the first load after building the tree, which
                // triggers an initial load and a full reorder from the protocol tree.
                this._treeUpdateRequest = true;
                return this.RootNode;
            }

        /// <summary>
        /// Updates the plate template
        /// </summary>
        /// <param name="plateTemplate"></param>
        /// <param name="platesChanged"></param>
        public void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged)
            {
                // Each node first takes the new template, then rebuilds its result layout from the
                // session, so the layout reflects the new template.
                foreach (var viewModel in RootNode.Flatten())
                {
                viewModel.UpdatePlateTemplate(plateTemplate, platesChanged);
                var entity = viewModel as IResultEntityViewModel;
                if (entity != null)
                {
                    entity.UpdateResultLayout(Session);
                }
            }
            //Trigger reload of data in dependent stepviews after UdpdateResultLayout()
            this.LoadAllResults(false);
        }

            /// <summary>
            /// Called whenever anything in the plates part of the session changed.
            /// </summary>
            /// <param name="layout">The new validated layout</param>
            public void PlatesChanged(PlateLayout layout)
            {
                foreach (var viewModel in RootNode.Flatten())
                {
                viewModel.PlatesChanged(layout);
                var entity = viewModel as IResultEntityViewModel;
                if (entity != null)
                {
                    entity.UpdateResultLayout(Session);
                }
            }
            //Trigger reload of data in dependent stepviews after UdpdateResultLayout()
            this.LoadAllResults(false);
        }

        /// <summary>
        /// Same sequence as PlatesChanged, but for changed sample groups: update each node, rebuild
        /// its layout, then reload.
        /// </summary>
        public void SampleGroupsChanged(PlateLayout layout)
        {
            foreach (var viewModel in RootNode.Flatten())
            {
                viewModel.SampleGroupsChanged(layout);
                var entity = viewModel as IResultEntityViewModel;
                if (entity != null)
                {
                    entity.UpdateResultLayout(Session);
                }
            }
            //Trigger reload of data in dependent stepviews after UdpdateResultLayout()
            this.LoadAllResults(false);
        }

            /// <summary>
            /// Informs all created result entities that the protocol has been executed.
            /// </summary>
            /// <param name="session">The executed session.</param>
            public void SessionExecuted(Session session)
            {
                // to be sure the latest instance of result rules is known
                this._dataProvider.SetSession(this.Session);

            foreach (var step in this.Session.Protocol.Steps)
            {
                var resultStep = this.GetNode<IResultEntityViewModel>(step.Id);
                if (resultStep == null)
                {
                    continue;
                }

                resultStep.SetResultGridReady();
                resultStep.SessionExecuted();
            }

            // result parameters are calculated during execution
            this.ClearOldResults();

            // An empty Guid as requester means the whole tree is marked recalculating rather than
            // a subset.
            this.Recalculate(new Guid(), RecalculationType.NameChange);
        }

        /// <summary>
        /// Called when field or group modes change on measurement step pages. An executed session
        /// must be recalculated; before execution a plain reload is enough.
        /// </summary>
        public void ReloadOnLayoutContentChange()
        {
            //field modes and group modes may be changed through Measurement steppages
            if (Session.IsExecutingOrExecuted)
            {
                Recalculate(new Guid(), RecalculationType.ModificationComplete);            
            }
            else
            {
                this.LoadAllResults(false);
            }
        }

        /// <summary>
        /// Updates all tree views after a protocol modification.
        /// </summary>
        /// <remarks>
        /// This method calls <see cref="LoadAllResults"/>.
        /// </remarks>
        public void ProtocolUpdated()
        {
            // An aborted run resets the execution flag, so a later LoadAllResults is not blocked
            // by it.
            if (this.Session.IsAborted)
            {
                this._isExecutionStarted = false;
                return;
            }

            // result step creation not allowed yet
            if (this._resultRules == null)
            {
                return;
            }

            // Don't reload when protocol is executing or finished executing but results tree
            // wasn't cleared yet
            if (this._isExecutionStarted || this.Session.IsExecutingOrExecuted)
            {
                return;
            }

            // Reaching here means rules are known and no execution is running or finished.
            this.LoadAllResults();
        }

        /// <summary>
        /// Marks the start of the execution and informs all result steps about it.
        /// </summary>
        /// <remarks>
        /// While execution is started no results are loaded.
        /// </remarks>
        public void ExecutionStart()
        {
            // While this flag is set, LoadAllResults returns at once, so no load can overwrite
            // results coming in from the run.
            this._isExecutionStarted = true;

            // Result steps should be given the message that a session has started execution.
            foreach (var step in this.Session.Protocol.Steps)
            {
                var resultStep = this.GetNode<IResultEntityViewModel>(step.Id);
                if (resultStep == null)
                {
                    continue;
                }

                resultStep.SessionStarted();
            }
        }

        
        /// <summary>
        /// Passes a session rename to every result node that exists for a step; steps without a
        /// node are skipped.
        /// </summary>
        internal void SessionNameUpdate(Session session)
        {
            foreach (var step in this.Session.Protocol.Steps)
            {
                var resultStep = this.GetNode<IResultEntityViewModel>(step.Id);
                if (resultStep != null)
                {
                    resultStep.SessionNameUpdate(session);
                }
            }
        }

        #endregion

        #region Methods

            /// <summary>
            /// Called on <see cref="SessionManager{TViewModel}.Session"/> updated.
            /// </summary>
            protected override void OnSessionUpdated()
            {
                this._dataProvider.SetSession(this.Session);
                // Setting ResultRules also refreshes the result manager and pushes the rules to
                // every existing node.
                this.ResultRules = this.SessionFacade.GetResultRules(this.Session);

            // set enabled state depending on session state
            this.RootNode.IsEnabled = !this.Session.IsLocked
                                      && !this.Session.State.HasFlag(SessionState.Opened)
                                      && !this.Session.State.HasFlag(SessionState.Locked);

            // update models and enable state
            foreach (var step in this.Session.Protocol.Steps)
            {
                // get result view model
                var resultViewModel = this.GetNode<IResultEntityViewModel>(step.Id);
                // Not every protocol step has a result node, for example steps that cannot have
                // results or have no mapped view model.
                if (resultViewModel == null)
                {
                    continue;
                }

                resultViewModel.IsEnabled = this.RootNode.IsEnabled;
                resultViewModel.UpdateModel(step);
                // The node is told about the updated session after its model is replaced.
                resultViewModel.SetSession(this.Session);

                // Prism does not inherit the IsBusy value into its parents.
                if (resultViewModel is ClassificationStepViewModel &&
                    resultViewModel.IsBusy)
                {
                    resultViewModel.IsBusy = false;
                }
            }

            // The first update after CreateTree loads with the initial flag; later updates load
            // normally.
            if (this._treeUpdateRequest)
            {
                this.LoadAllResults(true);
            }
            else
            {
                this.LoadAllResults();
            }

            // order
            if (this._treeUpdateRequest)
                {
                    // Run after the load so the order is built from the protocol tree's model
                    // (sessionLoad) rather than from its view models.
                    this.UpdateResultStepRootsOrder(true);
                    // Cleared so later updates reorder only on protocol node events.
                    this._treeUpdateRequest = false;
                }

                // if session is executed we have to show already executed protocol steps like measurements
                // and run log data
            if (this.Session.IsExecuted || this.Session.IsAborted)
                {
                    // Executed or aborted sessions already have run logs to show, so they are
                    // loaded here rather than waiting for a run.
                    this.LoadRunLogData();
                }
            }

        /// <summary>
        /// Signing changes the lock state, so the enabled state is worked out again and every node
        /// is told before a full recalculation.
        /// </summary>
        protected override  void OnSessionSigned()
        {
            base.OnSessionSigned();
            // set enabled state depending on session state
            this.RootNode.IsEnabled = !this.Session.IsLocked
                                      && !this.Session.State.HasFlag(SessionState.Opened)
                                      && !this.Session.State.HasFlag(SessionState.Locked);

            // update models and enable state
            foreach (var step in this.Session.Protocol.Steps)
            {
                var resultViewModel = this.GetNode<IResultEntityViewModel>(step.Id);
                if (resultViewModel == null)
                {
                    continue;
                }

                resultViewModel.IsEnabled = this.RootNode.IsEnabled;
                resultViewModel.SessionSigned(this.Session);
            }

            Recalculate(new Guid(), RecalculationType.ModificationComplete);
        }

            /// <summary>
            /// This method is used to indicate the running state on a specified node.
            /// It has to be implemented by the derived class because it depends in the special node class.
            /// </summary>
            /// <param name="id">Id of the node, which should know that it is running, as specified by the protocol</param>
            protected override void SetProtocolStepNodeRunning(Guid id)
            {
                // The result tree never shows per-step running state; the base class must not call
                // this for result managers.
                throw new NotImplementedException("Result steps don't provide running statuses");
            }

            /// <summary>
            /// Called whenever a result step node is selected
            /// </summary>
            /// <param name="obj">The selected node</param>
            protected override void OnNodeSelected(IBaseTreeViewModel obj)
            {
                base.OnNodeSelected(obj);

                var resultStep = obj as IResultStepViewModel;
                if (resultStep == null)
                {
                    return;
                }

                // Parameters are refreshed on selection so a result step shows values that match
                // the current session.
                resultStep.UpdateParameters(this.Session);
            }

            #endregion

            #region Methods

            private void DataProvider_ResultsLoaded(object sender, IDictionary<Guid, ResultData> e)
            {
                this.OnResultDataLoaded(e);
            }

            private void DataProvider_ResultsReceived(object sender, ResultEventArgs e)
            {
                this.OnResultsReceived(e.Results, e.StepId, e.Step);
            }

        private void DataProvider_RunLogsReceived(object sender, IList<ExecutionLog> e)
            {
                this.OnRunLogsReceived(e);
            }

        /// <summary>
        /// Executes a <see cref="ResultsProvider"/> in order to retrieve all result data from the result manager.
        /// </summary>
        /// <remarks>
        /// This method will be called whenever the protocol was changed. A <see cref="ResultsProvider"/> is
        /// created and passed to a thread pool for execution. The resulting tree will set the results retrieved
        /// from the result manager to their corresponding result items.
        /// Executing further steps <see cref="ExecutionStart"/> will clear all published results. Therefore this
        /// result operation will only be executed before execution started.
        /// </remarks>
        private void LoadAllResults(bool initial = false)
        {
            // During a run, results arrive through ResultsReceived and a load here would clear
            // them.
            if (this._isExecutionStarted)
            {
                return;
            }

            // With no measurement or dispense step and no result steps, there is nothing to load;
            // the tree keeps its state.
            if (!this.Session.Protocol.ProtocolSteps.Any(s => s.IsMeasurementStep() || s.Type == StepType.DispenseMeasurement) && 
                this.Session.Protocol.ResultSteps.Count == 0)
            {
                return;
            }

            // don't start new if provider is already loading
            if (this._dataProvider.Loading)
            {
                return;
            }

            this._dataProvider.SetSession(this.Session);

            // set treeitem busy (load in progress)
            this.RootNode.Children.Flatten().Where(r => !(r is ResultsRootViewModel)).ToList().
                ForEach(n => n.IsBusy = true);

            // Old values are cleared before the asynchronous load, so stale results are never
            // shown next to new ones.
            this.ClearOldResults();
            this._dataProvider.LoadAllResults(initial);
        }

            /// <summary>
            /// Retrieves the run log data from the session facade and sets it to the tree structure.
            /// </summary>
            private void LoadRunLogData()
            {
                var protocolRules = this._sessionFacade.GetProtocolRules(this.Session);
                var capability = protocolRules.InstrumentCapability;
                this.RootNode.SetRunLog(this.Session, capability);
            }

            /// <summary>
            /// Creates a result tree based upon the specified node.
            /// </summary>
            /// <param name="steps">The node to base the tree upon.</param>
            /// <remarks>
            /// This is a recursive method.
            /// </remarks>
            private void CreateResultTree(IEnumerable<Node<Step>> steps)
            {
                // A rebuilt tree gets a new ribbon; the previous one is disposed so its commands
                // stop pointing at this manager.
                if (this._ribbon != null) this._ribbon.Dispose();
            // The ribbon's add command is bound to OnAddResultStep and its enabled state to
            // CanAddResultStep, so those rules decide which buttons are enabled.
            this._ribbon = ResultRibbonCategories.GetResultCategoryViewModel(this.OnAddResultStep, this.CanAddResultStep, this.OnDebugCommand);

                this.RootNode = new ResultsRootViewModel(this.ViewId)
                {
                    Name = SessionModule.ResultsHeader,
                    OnSelected = this.OnNodeSelected,
                    Ribbon = this._ribbon,
                    SummaryTreeManager = this._summaryTreeManager
                };

                foreach (var step in steps)
                {
                    this.CreateResultNodesRecursively(step, this.RootNode);
                }
            }

            /// <summary>
            /// Recursively iterates through a <see cref="Node{Step}"/> collection. For each <see cref="ProtocolStep"/>
            /// a ViewModel is generated representing the result data for that <see cref="ProtocolStep"/>.
            /// </summary>
            /// <param name="step">The <see cref="Step"/></param>
            /// <param name="parentNode">Parent node in result tree.</param>
            /// <returns>The <see cref="IBaseTreeViewModel"/> for the specified step.</returns>
            private void CreateResultNodesRecursively(Node<Step> step, IBaseTreeViewModel parentNode)
            {
                // Protocol steps always become root nodes (see CreateProtocolStepResultNode); only
                // result steps use the parent passed in.
                IBaseTreeViewModel currentNode =
                    step.Current is ProtocolStep
                        ? (IBaseTreeViewModel)this.CreateProtocolStepResultNode(step.Current)
                    : (IBaseTreeViewModel)this.CreateResultStepNode(step.Current, parentNode);

                // A null node means the step cannot have results or has no entry in the type maps.
                // Building the tree then fails with an exception instead of skipping the step, so
                // every step type reaching here must be mapped.
                if (currentNode == null)
                {
                    throw new NotImplementedException(
                        $"Result node for step of type '{step.Current.GetType()}' is not yet implemented");
                }

                foreach (var child in step.Childs)
                {
                    this.CreateResultNodesRecursively(child, currentNode);
                }
            }

            /// <summary>
            /// Creates a new tree node for a protocol result.
            /// </summary>
            /// <param name="step">
            /// Protocol step containing the results.
            /// </param>
            /// <returns>
            /// The <see cref="ProtocolStepResultViewModel"/>.
            /// </returns>
            private IProtocolStepResultViewModel CreateProtocolStepResultNode(Step step)
            {
                // Only protocol steps with results allowed and a result view model associated for the step-type
                var protocolStep = step as ProtocolStep;
                // A non-protocol step, or one without results, gives no node.
                if (protocolStep == null || !protocolStep.CanHaveResults())
                {
                    return null;
                }

                // Protocol steps missing from _protocolStepTypeResultMap give no node; adding a
                // new measurement type needs an entry there.
                Type viewModelType;
                if (!this._protocolStepTypeResultMap.TryGetValue(protocolStep.Type, out viewModelType))
                {
                    return null;
                }

                // Create the viewmodel through the associations and add it to the tree.
                var callerId = protocolStep.GetRootStep().Id;

                // Define two local-scope actions
                // once for result recalculation
                async void DisableResults(List<Guid> ids, bool disabled)
                {
                    // The disable flags must be saved by the provider before recalculating,
                    // otherwise the recalculation would use the old flags.
                    await this._dataProvider.SetResultsDisable(ids, disabled);
                    this.Recalculate(callerId, RecalculationType.ModificationComplete);
                }

                // another for updating the session xml data and dirty state
                Brimerel.MIP.UI.SessionModule.ViewModels.SessionViewModel svm = this._sessionExecutor as Brimerel.MIP.UI.SessionModule.ViewModels.SessionViewModel;
                Action<bool> updateXml = null;
                Action updateIsDirty = null;
                // These callbacks are wired only when the executor is a SessionViewModel;
                // otherwise the view model gets null for both.
                if (svm != null)
                {
                    updateXml = svm.UpdateSessionXmlData;
                    updateIsDirty = svm.UpdateIsDirty;
                }              

                    // create viewmodel and initialize
                var newResult = (IProtocolStepResultViewModel)
                    Activator.CreateInstance(
                    viewModelType,
                    protocolStep,
                    this.Session.PlateLayout.DefaultPlateTemplate,
                    this.ViewId,
                    (Action<List<Guid>, bool>)DisableResults,
                    updateXml,
                    this._authorization,
                    updateIsDirty);

                // The result node is always added directly under the root and named after the
                // protocol step.
                this.InitializeNode(newResult, this.RootNode, protocolStep, protocolStep.Name);

                return newResult;
            }

            /// <summary>
            /// Creates a new tree node for result steps.
            /// </summary>
            /// <param name="step">
            /// The step.
            /// </param>
            /// <param name="parentNode">
            /// The parent node.
            /// </param>
            /// <returns>
            /// The <see cref="ProtocolStepResultViewModel"/>.
            /// </returns>
        private IResultStepViewModel CreateResultStepNode(Step step, IBaseTreeViewModel parentNode)
            {
                var resultStep = step as ResultStep;
                if (resultStep == null)
                {
                    return null;
                }

                // A curve fit needs the plate's sample groups before its view model is built, so
                // they are assigned to the step first.
                var preCalc = step as CurveFitStep;
                if (preCalc != null)
                {
                    preCalc.SampleGroups = Session.PlateLayout.SampleGroups;
                }

                // add the appropriate side-panel and property viewmodel
                Type viewModelType;
                // Result step types missing from _resultStepTypeResultMap give no node.
                if (!this._resultStepTypeResultMap.TryGetValue(resultStep.Type, out viewModelType))
                {
                    return null;
                }

                // Create the viewmodel through the associations and add it to the tree.
                var callerId = step.GetRootStep().Id;

                // Define two local-scope actions
                // once for result recalculation
                async void DisableResults(List<Guid> ids, bool disabled)
                {
                    await this._dataProvider.SetResultsDisable(ids, disabled);
                    this.Recalculate(callerId, RecalculationType.ModificationComplete);
                }

                // another for updating the session xml data and dirty state
                Brimerel.MIP.UI.SessionModule.ViewModels.SessionViewModel svm = this._sessionExecutor as Brimerel.MIP.UI.SessionModule.ViewModels.SessionViewModel;
                Action<bool> updateXml = null;
                Action updateIsDirty = null;
                if (svm != null)
                {
                    updateXml = svm.UpdateSessionXmlData;
                    updateIsDirty = svm.UpdateIsDirty;
                }

                // Same constructor arguments as for protocol step nodes, so result view models
                // must share that signature.
                var newResult = (IResultStepViewModel)
                    Activator.CreateInstance(
                        viewModelType, 
                        resultStep, 
                        this.Session.PlateLayout.DefaultPlateTemplate, 
                        this.ViewId,
                        (Action<List<Guid>, bool>)DisableResults,
                        updateXml, 
                        this._authorization,
                        updateIsDirty);

                this.InitializeNode(newResult, parentNode, resultStep);

                // Only result steps can be removed or renamed by the user; these two handlers are
                // removed again in OnRemoveRequested and RemoveResultStepEventHandlers.
                newResult.RemoveRequested += this.OnRemoveRequested;
                newResult.EditableName.IsBeingEditedChanged += this.EditableNameOnIsBeingEditedChanged;
                return newResult;
            }

            private void EditableNameOnIsBeingEditedChanged(object sender, EventArgs eventArgs)
            {
                var input = sender as EditableNameViewModel;
                if (input == null)
                {
                    return;
                }
                // Only the end of editing counts as a rename; starting an edit is ignored.
                if (input.IsBeingEdited)
                {
                    return;
                }

                var viewModel = input.Item as IBaseTreeViewModel;

                if (viewModel != null)
                {
                    this.OnNodeRenamed(viewModel);
                }
            }

            /// <summary>
            /// Called whenever a result step should be added to the result tree
            /// </summary>
            /// <param name="type">The type of the result step to be added</param>
            private void OnAddResultStep(StepType type)
            {
                // With nothing selected, the root is the starting point for finding where the new
                // step goes.
                var parent = this.SelectedNode ?? this.RootNode;

                // The result manager decides the actual parent, which may differ from the selected
                // node; a null parent means the type cannot be placed.
                var parentNode = this.FindParentNodeForAdding(this._resultManager, type, parent);
                if (parentNode == null)
                {
                    return;
                }

                this.AddStep(type, parentNode);
            }

            private void OnDebugCommand(Int32 param)
            {
                // Only value 1 is handled; other values do nothing.
                switch (param)
                {
                    case 1: // force recalculation
                        Recalculate(default(Guid), RecalculationType.ModificationComplete);
                        break;
                }
            }

            /// <summary>
            /// Adds a new result step to rhe result tree
            /// </summary>
            /// <param name="type">The type of the step</param>
            /// <param name="parent">The parent of the new step</param>
            private void AddStep(StepType type, IBaseTreeViewModel parent)
            {
                // We don't want automatic names for the result steps, because they shouldn't change when deleting other result steps.
                var suggestedName = StepNameProvider.GetDefaultName<ResultStep>(type, this.Session.Protocol.ResultSteps);
                // The step is first created in the model; the view model is then built from the
                // model entry with the returned id.
                var newStepId = this._resultManager.AddStep(type, suggestedName, parent.Id);

                // Single throws if the manager did not add exactly one step with this id.
                var newStep = this.Session.Protocol.ResultSteps.Single(p => p.Id == newStepId);

                var inserted = this.CreateResultStepNode(newStep, parent) as BaseTreeViewModel;

                if (inserted == null)
                {
                    return;
                }

                // Cleared here as well, since a load may have set busy on other nodes.
                inserted.IsBusy = false;

            // result is calculated after new result step is added
                this.OnRecalculationRequested(inserted, RecalculationType.StepAdded);
                this.OnNodeAdded(inserted);
            }

            private void OnProtocolStepNodeRemoved(object sender, TreeNodeEventArgs e)
            {
                var resultNode = this.GetNode<IProtocolStepResultViewModel>(e.Node.Id);

                var ps = resultNode == null ? null : resultNode.GetModel<ProtocolStep>();
                // Steps that cannot have results never had a result node, so there is nothing to
                // remove.
                if (ps == null || !ps.CanHaveResults())
                {
                    return;
                }

                this.RemoveNodeAndChildren(resultNode);
            }

            private void OnProtocolStepNodeAdded(object sender, TreeNodeEventArgs e)
            {
                var protocolStepViewModel = e.Node as IProtocolStepViewModel;
                if (protocolStepViewModel == null)
                {
                    return;
                }

                var inserted = this.CreateProtocolStepResultNode(protocolStepViewModel.GetModel<ProtocolStep>());
                if (inserted == null)
                {
                    return;
                }

                // A new node takes the tree's current enabled state, so it cannot be edited in a
                // locked session.
                inserted.IsEnabled = this.RootNode.IsEnabled;

                // The node is appended under the root by InitializeNode; reordering moves it to
                // its protocol position.
                this.UpdateResultStepRootsOrder();
                this.OnNodeAdded(inserted);
            }

            private void OnProtocolStepNodeMoved(object sender, TreeNodeEventArgs e)
            {
                this.UpdateResultStepRootsOrder();
            }

            private void OnProtocolStepNodeChanged(object sender, TreeNodeEventArgs e)
            {
                IProtocolStepResultViewModel resultNode = this.GetNode<IProtocolStepResultViewModel>(e.Node.Id);
                var ps = resultNode == null ? null : resultNode.GetModel<ProtocolStep>();
                if (ps == null || !ps.CanHaveResults())
                {
                    return;
                }

                // Only these measurement view models can switch between single point and
                // multipoint here.
                if (e.Node is FluorometricMeasurementViewModel || e.Node is PhotometricMultiWavelengthMeasurementViewModel || e.Node is TrfMeasurementViewModel)
                {
                    var measStep = ps as MeasurementStep;

                    if (measStep != null)
                    {
                        bool isCurrentMultipoint = resultNode.MeasurementType == MeasurementType.MultiPoint;
                        bool measurementSetAsMultipoint = measStep.IsMultipoint || (measStep.IsFluoroSpotEquivalentMeasurement ?? false);
                        // The layout is rebuilt only when the multipoint state actually flips, in
                        // either direction; an unchanged state keeps the current layout.
                        if ((!isCurrentMultipoint && measurementSetAsMultipoint) || (isCurrentMultipoint && !measurementSetAsMultipoint))
                        {
                            resultNode.UpdateResultLayout(this.Session);
                        }
                    }
                }
            }

            private void OnProtocolStepNodeRenamed(object sender, TreeNodeEventArgs e)
            {
                var resultNode = this.GetNode<IProtocolStepResultViewModel>(e.Node.Id);
                if (resultNode == null)
                {
                    return;
                }

                // The protocol step model is reread so the result node shows the new name.
                var protocolStep = resultNode.GetModel<ProtocolStep>();
                resultNode.UpdateModel(protocolStep);
                resultNode.Name = protocolStep.Name;
            }

            /// <summary>
            /// Checks if a result step of the specified ype can be added to the result tree.
            /// </summary>
            /// <param name="type">Type of the result step.</param>
            /// <returns><code>True</code> if the step with the specified type can be added, <code>false</code> otherwise</returns>
            /// <remarks>
            /// Checks if the <see cref="_resultManager"/> is available and if the step type is allowed.
            /// A currently selected node may also affect whether a node can be added or not.
            /// </remarks>
            private Boolean CanAddResultStep(StepType type)
            {
                // check whether result manager is available for the current protocol
                // and whether the given step type is a result step type
                if (this._resultManager == null
                    || this.Session.IsExecuting
                    || this.Session.IsLocked
                    || this.Session.State.HasFlag(SessionState.Opened)
                    || this.Session.State.HasFlag(SessionState.Locked))
                {
                    return false;
                }

                // check, if the selected node currently accepts new children with the given type
                var selectedNode = this.SelectedNode as IResultEntityViewModel;
                var selectedStep = selectedNode?.GetModel<Step>();
                // Passing a null step (nothing or the root selected) asks which types are allowed
                // at the top level.
                var allowdStepTypesArray = this._resultManager.GetAllowedResultSteps(selectedStep);
                var allowedStepTypesArrayContainsStepType = allowdStepTypesArray.Any(x => x == type);

                // The per-type rules below apply only to a selected node that has data which is
                // not calculated; otherwise the manager's list alone decides.
                if (allowedStepTypesArrayContainsStepType && selectedNode != null && selectedNode.ResultItem != null && selectedNode.ResultType != ResultType.Calculated)
                {                   
                    // Data that is both spectral and kinetic takes no further step of any type.
                    if (selectedNode.ResultItem.IsSpectral && selectedNode.ResultItem.IsKinetic)
                    {
                        return false;
                    }
                    switch (type)
                    {
                        // Mean, SD and CV need single-value data; multipoint data is refused.
                        case StepType.AverageSDCV:
                            if (selectedNode.ResultItem.IsMultipoint)
                            {
                                return false;
                            }
                            // QC calc not allowed for spectra:
                            if (selectedNode is SpectralReductionViewModel
                                && ((SpectralReductionViewModel)selectedNode).SelectedCalculationType ==
                                CalculationType.SampleQC)
                            {
                                return false;
                            }
                            break;
                        case StepType.DilutionCorrection:
                            if (selectedNode.ResultItem.IsMultipoint)
                            {
                                return false;
                            }
                            // Dilution correction is refused after kinetic reductions that give
                            // slopes relative to the maximum.
                            var kinRedVm = selectedNode as KineticReductionViewModel;
                            if (kinRedVm != null)
                            {
                                CalculationType kinType = kinRedVm.SelectedCalculationType;
                                if (kinType == CalculationType.SlopeToMax ||
                                    kinType == CalculationType.SlopeFromMax ||
                                    kinType == CalculationType.SlopeToFromMax)
                                {
                                    return false;
                                }
                            }
                            break;
                        case StepType.CustomFormula:
                            if (selectedNode.ResultItem.IsMultipoint)
                            {
                                return false;
                            }
                            break;
                        case StepType.SpectralModificationStep:
                            // Spectral modification is refused after spectral reductions that give
                            // QC, excitation-emission wavelength or scan results.
                            var spectralReductionVm = selectedNode as SpectralReductionViewModel;
                            if (spectralReductionVm != null)
                            {
                                CalculationType spectralType = spectralReductionVm.SelectedCalculationType;
                                if (spectralType == CalculationType.SampleQC ||
                                    spectralType == CalculationType.ExcitationEmissionWavelength ||
                                    spectralType == CalculationType.WavelengthScanResult)
                                {
                                    return false;
                                }
                            }
                            break;
                        // Curve fit needs plain single values: no multipoint, spectral or kinetic
                        // data.
                        case StepType.CurveFit:
                            if (selectedNode.ResultItem.IsMultipoint || selectedNode.ResultItem.IsSpectral ||
                                selectedNode.ResultItem.IsKinetic)
                            {
                                return false;
                            }
                            // QC calc not allowed for spectra:
                            if (selectedNode is SpectralReductionViewModel && ((SpectralReductionViewModel)selectedNode).SelectedCalculationType == CalculationType.SampleQC)
                            {
                                return false;
                            }
                            // If concentration calculated, no curve fit allowed
                            if (selectedNode is PathlengthCorrectionStepViewModel)
                            {
                                PathlengthCorrectionStepViewModel normStep = (PathlengthCorrectionStepViewModel)selectedNode;
                                if (normStep.AreConcentrationsCalculated && normStep.UseConcentrationWithChildren)
                                {
                                    return false;
                                }
                            }
                            break;
                        case StepType.ClassificationStep:
                        case StepType.Normalization:
                        case StepType.QualityControl:
                            if (selectedNode.ResultItem.IsMultipoint || selectedNode.ResultItem.IsSpectral ||
                                selectedNode.ResultItem.IsKinetic)
                            {
                                return false;
                            }
                            // QC calc not allowed for spectra:
                            if (selectedNode is SpectralReductionViewModel && ((SpectralReductionViewModel)selectedNode).SelectedCalculationType == CalculationType.SampleQC)
                            {
                                return false;
                            }                         
                            break;
                        case StepType.PathlengthCorrection:
                            if (selectedNode.ResultItem.IsMultipoint)
                            {
                                return false;
                            }
                            break;
                        case StepType.GraphCurve:
                            if (selectedNode.ResultItem.IsMultipoint)
                            {
                                return false;
                            }
                            break;
                        // Kinetic reduction needs kinetic data that is not also spectral, and is
                        // refused after reductions that already give a single time or slope value,
                        // or pass through.
                        case StepType.KineticReduction:
                            // If concentration calculated, no kinetic reduction allowed
                            if (selectedNode is PathlengthCorrectionStepViewModel)
                            {
                                PathlengthCorrectionStepViewModel normStep = (PathlengthCorrectionStepViewModel)selectedNode;
                                if (normStep.AreConcentrationsCalculated && normStep.UseConcentrationWithChildren)
                                {
                                    return false;
                                }
                            }
                            // Not allowed after these kinetic reductions
                            if (selectedNode is KineticReductionViewModel)
                            {
                                CalculationType kinType = ((KineticReductionViewModel)selectedNode).SelectedCalculationType;
                                if (kinType == CalculationType.PassThrough ||
                                    kinType == CalculationType.WavelengthScanResult ||
                                    kinType == CalculationType.TimeToMin ||
                                    kinType == CalculationType.SlopeFromMax ||
                                    kinType == CalculationType.SlopeToFromMax ||
                                    kinType == CalculationType.TimeToMax ||
                                    kinType == CalculationType.SlopeToMax)
                                {
                                    return false;
                                }
                            }
                            if (selectedNode.ResultItem.IsSpectral && selectedNode.ResultItem.IsKinetic) // not allowed on spectral kinetic data
                            {
                                return false;
                            }
                            else if (!selectedNode.ResultItem.IsKinetic) // only allowed on kinetic data
                            { 
                                return false; 
                            }
                            break;
                        case StepType.MultipointReduction:
                            //Multipoint reduction not allowed after Multipoint Reduction step
                            if (selectedNode is MultipointReductionViewModel)
                            { 
                                return false; 
                            }
                            // Here the data shape decides alone, even over the manager's allowed
                            // list: multipoint data only, and never after another multipoint
                            // reduction.
                            return selectedNode.ResultItem.IsMultipoint;
                        case StepType.SpectralReduction:
                            // If concentration calculated, no further mod of spectra allowed
                            if (selectedNode is PathlengthCorrectionStepViewModel)
                            {
                                PathlengthCorrectionStepViewModel normStep =
                                    (PathlengthCorrectionStepViewModel)selectedNode;
                                if (normStep.AreConcentrationsCalculated && normStep.UseConcentrationWithChildren)
                                {
                                    return false;
                                }
                            }
                            if (selectedNode is SpectralReductionViewModel)
                            {
                                CalculationType spectralType = ((SpectralReductionViewModel)selectedNode).SelectedCalculationType;
                                if (spectralType == CalculationType.SampleQC ||
                                    spectralType == CalculationType.ConcentrationAtWavelength ||
                                    spectralType == CalculationType.IntensityAtWavelength ||
                                    spectralType == CalculationType.MaximumAbsorbanceBelow ||
                                    spectralType == CalculationType.WavelengthScanResult
                                    )
                                {
                                    return false;
                                }
                            }
                            // As with multipoint reduction, this returns directly: spectral data
                            // only, and not after reductions that already turn spectra into single
                            // values or after concentrations were calculated.
                            return selectedNode.ResultItem.IsSpectral;
                    }
                }

                // Reached for types without extra rules, or when no data-bearing node is selected.
                return allowedStepTypesArrayContainsStepType;
            }

            /// <summary>
            /// Initializes the specified <see cref="IEntityViewModel"/> instance.
            /// </summary>
            /// <param name="node">The instance that has to be initialized.</param>
            /// <param name="parentNode">The parent.</param>
            /// <param name="name">The name.</param>
        /// <param name="step">The step</param>
            private void InitializeNode(IResultEntityViewModel node, IBaseTreeViewModel parentNode, Step step, string name = null)
            {
                // add and set expanded
                parentNode.Children.Add(node);
                // Parent is set after the child is added and before ChildrenChanged, so handlers
                // see a consistent link.
                node.Parent = parentNode;
                parentNode.ChildrenChanged();

                if (!string.IsNullOrEmpty(name))
                {
                    node.Name = name;
                }

                // The id is the step id; GetNode, ordering and result lookup all find nodes by it,
                // so it must match the model.
                node.Id = step.Id;
                node.Ribbon = parentNode.Ribbon;
                node.OnSelected = this.OnNodeSelected;
                node.ResultRules = this.ResultRules;
                node.SetSession(this.Session);
                node.SetSessionFacade(this.SessionFacade as Brimerel.MIP.Reader.Domain.ISessionFacade);
                // Every node can request recalculation; Dispose detaches this again through
                // RemoveResultStepEventHandlers.
                node.RecalculationRequested += this.OnRecalculationRequested;
                node.IsBusy = false; // recalc is done to update each node
            }

            /// <summary>
            /// Called on remove requested
            /// </summary>
            /// <param name="sender">Sender of the event which is a <see cref="ResultStepViewModel"/></param>
            /// <param name="e">Event arguments</param>
            private async void OnRemoveRequested(object sender, EventArgs e)
            {
                // Removal is ignored while result data is being put into the nodes.
                if (_settingData)
                {
                    return;
                }

                if (this._resultManager == null)
                {
                    return;
                }

                if (!(sender is IEntityViewModel))
                {
                    return;
                }

                var step = (sender as IEntityViewModel).GetModel<ResultStep>();
                if (step == null)
                {
                    return;
                }

                var stepId = step.Id;
                // The node is looked up by id instead of using the sender, so the node found in
                // the tree is the one removed.
                var node1 = this.GetNode<IEntityViewModel>(stepId);

                // confirm
                var svm = _sessionExecutor as Brimerel.MIP.UI.SessionModule.ViewModels.SessionViewModel;
                if (svm != null )
                {
                    bool? result = null;
                    // The dialog is asked again for as long as it returns null; only true or false
                    // ends the loop.
                    while (result == null)
                    {
                        result = await svm.ConfirmStepDeletion(node1.Name);
                    }
                    if (result == false)
                    {
                        return;
                    }
                }

                // unsubscribe input removal request
                node1.RemoveRequested -= this.OnRemoveRequested;
                var resultRoot = sender as IResultStepViewModel;
                if (resultRoot != null)
                {
                    resultRoot.EditableName.IsBeingEditedChanged -= this.EditableNameOnIsBeingEditedChanged;
                }

                // This is asked before deletion, while the step still exists in the session.
                var needsRecalculation = await this._sessionFacade.StepRemoveNeedsRecalculation(this.Session, stepId);

                // remove view model from tree
                this.RemoveNodeAndChildren(node1);

                // remove step from result manager
                this._resultManager.DeleteStep(stepId);

                // recalculate
                if (!this._initialLoadDone && this.Session.IsExecutingOrExecuted)
                {
                    return;
                }
                // When removal needs no recalculation, the provider is still called with the
                // bypass flag, and nodes are not marked recalculating.
                this.Recalculate( default(Guid), RecalculationType.StepRemoved, !needsRecalculation);
            }

            /// <summary>
            /// Called whenever a step view model instance requests recalculation
            /// </summary>
            /// <param name="sender">The sender. This is a result step view model instance</param>
            /// <param name="reason">The reason why recalculation is requested</param>
            private void OnRecalculationRequested(object sender, RecalculationType reason)
            {
                IBaseTreeViewModel destNode = null;
                // Same rule as on removal: nothing is recalculated until the first load of an
                // executed session is done.
                if (!this._initialLoadDone && this.Session.IsExecutingOrExecuted)
                {
                    return;
                }
                if (sender != null)
                {
                    destNode = sender as IBaseTreeViewModel;
                }

                if (destNode != null)
                {
                    this.Recalculate(destNode.Id, reason);
                }
                else
                {
                    // A sender that is not a tree node recalculates the whole tree.
                    this.Recalculate(default(Guid), reason);                   
                }
            }

            /// <summary>
            /// Executes a <see cref="ResultsProvider"/> in order to retrieve recalculate and return.
            /// </summary>
            /// <remarks>
            /// This method will be called whenever the protocol was changed. A <see cref="ResultsProvider"/> is
            /// created and passed to a thread pool for execution. The resulting tree will recalculate all results.
            /// Executing further steps <see cref="ExecutionStart"/> will clear all published results. Therefore this
            /// result operation will only be executed before execution started.
            /// </remarks>
            private async Task Recalculate(Guid requesterId = default(Guid), RecalculationType type = RecalculationType.ModificationComplete, Boolean bypassActualCalculation = false)
            {
                if (!bypassActualCalculation)
                {
                    var flatList = this.RootNode.Flatten();

                    if (requesterId != default(Guid))
                    {
                        // Only nodes that depend on the requester are flagged; the provider works
                        // out that set from the step id.
                        var ids = await this._dataProvider.GetItemsToRecalculate(requesterId);

                        flatList.Where(r => ids.Contains(r.Id)).ToList().
                            ForEach(n => Brimerel.MIP.UI.App.WpfUI.Common.DispatcherHelper.ExecuteNow(() => n.IsRecalculating = true));
                    }
                    else
                    {
                        flatList.Where(r => !(r is ResultsRootViewModel)).ToList().
                            ForEach(n => DispatcherHelper.ExecuteNow(() => n.IsRecalculating = true));
                    }
                }

                // Runs even when bypassed, so the provider still gets the request with its type.
                this._dataProvider.Recalculate(requesterId, type, bypassActualCalculation);

                // Fired right after the provider call, not when recalculation ends.
                if (RecalculationRequestedEvent != null)
                    RecalculationRequestedEvent(this, new Brimerel.MIP.UI.SessionModule.Events.SessionRecalculationEventArgs() { RecalcType = type});
            }

            /// <summary>
            /// Depth first, parent before children: a parent A with children B and C gives A, B, C.
            /// </summary>
            private List<Node<ProtocolStep>> Flatten(List<Node<ProtocolStep>> e)
            {
                List<Node<ProtocolStep>> result = new List<Node<ProtocolStep>>();

                foreach (Node<ProtocolStep> node in e)
                {
                    result.Add(node);

                    if (node.Childs.Any())
                    {
                        var child = Flatten(node.Childs);
                        result.AddRange(child.ToList());
                    }
                }

                return result;
            }

        private void UpdateResultStepRootsOrder(Boolean sessionLoad = false)
        {
            // When loading a session, leaves of the protocol model tree give the order; otherwise
            // the ordered view-model tree, filtered to steps that can have results. Protocol-step
            // result nodes come first in that order, then result steps by OrderNumber.
            var protocolOrder = sessionLoad ? this.Flatten(this._protocolTreeManager.ProtocolTree.Roots).Where(x => !x.Childs.Any()).Select(x => x.Id).ToList() : this._protocolTreeManager.RootNode.Children.OrderTree().Flatten().Where(x => ((IProtocolStepViewModel)x).GetModel<ProtocolStep>().CanHaveResults()).Select(x => ((IProtocolStepViewModel)x).GetModel<ProtocolStep>().Id).ToList();

            var newResultOrder = new List<IBaseTreeViewModel>();

            foreach (var pid in protocolOrder)
            {
                foreach (var child in this.RootNode.Children)
                {
                    // Root children without a matching protocol id are dropped here and, if they
                    // are not result steps, disappear from the root.
                    if (pid == child.Id)
                    {
                        newResultOrder.Add(child);
                        break;
                    }
                }
            }

            var resultStepsOrdered = this.RootNode.Children.Where(x => x is IResultStepViewModel).Select(x => x as IEntityViewModel).OrderBy(x => x.GetModel<Step>().OrderNumber).ToList();

            var rest = newResultOrder.Concat(resultStepsOrdered);

            // The collection is replaced rather than reordered, so bindings must listen for the
            // Children property change raised by ChildrenChanged.
            this.RootNode.Children = new ObservableCollection<IBaseTreeViewModel>(rest);
            this.RootNode.ChildrenChanged();
        }

            /// <summary>
            /// Called whenever a reslt set was loaded from the result manager
            /// </summary>
            /// <param name="results">The loaded data</param>
            /// <remarks>
            /// This method puts all the results into their corresponding step view models
            /// </remarks>
            private void OnResultDataLoaded(IDictionary<Guid, ResultData> results)
            {
            // Blocks removal requests while nodes take in data; cleared at the end of this method.
            this._settingData = true;
            // get all view models of all result steps in a flattened list

            var flatViewModelList = this.RootNode.Flatten().OfType<IResultEntityViewModel>().ToArray();
            foreach (var viewModel in flatViewModelList)
            {
                ResultData resultData;
                // Nodes without an entry in the loaded set only drop their recalculating flag and
                // keep their cleared state.
                if (!results.TryGetValue(viewModel.Id, out resultData))
                {
                    viewModel.ClearRecalculating();
                    continue;
                }

                viewModel.AddResultData(resultData, this.Session);
                    this.OnNodeChanged(viewModel);
                    
            }

            // Merge steps take their sources again once every node holds its data.
            foreach (var merge in flatViewModelList.OfType<MergeDataStepViewModel>())
            {
                merge.DataSource.Update();
            }

            // Export runs after every node has its data, and again after every later load while
            // the flag stays set.
            if (this.ExportWhenReady)
            {
                // call export
                var svm = this._sessionExecutor as Brimerel.MIP.UI.SessionModule.ViewModels.SessionViewModel;
                if (svm != null)
                {
                    svm.ExportSessionData();
                }
            }
            this._settingData = false;
            // From here on, recalculation requests for an executed session are acted on.
            this._initialLoadDone = true;
            }

            /// <summary>
            /// Called whenever a result set was received.
            /// </summary>
            /// <param name="results">The received results.</param>
            /// <param name="stepId">The id of the step the result set belongs to.</param>
        /// <param name="step">The step</param>
        /// <remarks>
        /// This method is triggered whenever a protocol step delivers a new result set.
        /// Found result sets will be put into the result items corresponding ViewModel.
        /// As soon as a result was received the result view updates its state. Until that
        /// this panel will be displayed as empty.
        /// </remarks>
        private void OnResultsReceived(IEnumerable<Brimerel.MIP.UI.SessionModule.Result.Models.Result> results, Guid stepId, Step step)
            {
            // Set before the check, so returning early leaves it set and removal requests stay
            // blocked.
            this._settingData = true;
            if (this._preventResultSending)
                {
                return;
            }

            // Results are routed only to protocol-step nodes; an unknown step id throws instead of
            // being dropped.
            IResultEntityViewModel result = (IResultEntityViewModel)this.GetNode<IProtocolStepResultViewModel>(stepId);

                if (result == null)
                {
                    throw new ArgumentException("stepId");
                }

            result.AddResults(results);
            this._settingData = false;
            }

            /// <summary>
            /// Called whenever a run log data was received
            /// </summary>
            /// <param name="runLogEntries">the provided run entries</param>
            private void OnRunLogsReceived(IList<ExecutionLog> runLogEntries)
            {
                foreach (var item in runLogEntries)
                {
                    // Entries are appended in the order received.
                    this.RootNode.AddRunLogData(item);
                }
            }

            /// <summary>
            /// Remove wired events of a result entity view model
            /// </summary>
            /// <param name="resultEntityViewModel"></param>
            private void RemoveResultStepEventHandlers(IResultEntityViewModel resultEntityViewModel)
            {
                resultEntityViewModel.RecalculationRequested -= this.OnRecalculationRequested;
                resultEntityViewModel.RemoveRequested -= this.OnRemoveRequested;
                resultEntityViewModel.OnSelected = null;

                // Not every result entity can be renamed, and a renameable one may have no
                // editable name yet.
                var renameable = resultEntityViewModel as IRenameable;
                if (renameable != null)
                    if (renameable.EditableName != null)
                {
                    renameable.EditableName.IsBeingEditedChanged -= this.EditableNameOnIsBeingEditedChanged;
                }
            }

            /// <summary>
            /// Clears result tree after recalculation;
            /// </summary>
        private void ClearOldResults()
            {
            foreach (var resultView in this.RootNode.Flatten().Where(r => !(r is ResultsRootViewModel)).ToList())
            {
                // Non-entity nodes have no results to clear.
                var result = resultView as IResultEntityViewModel;
                result?.ClearResults();
            }
        }

            #endregion

#region fields
          
            /// <summary>
            /// The protocol tree manager.
            /// </summary>
            private readonly ProtocolTreeManager _protocolTreeManager;

            /// <summary>
            /// The summary tree manager.
            /// </summary>
            private readonly SummaryTreeManager _summaryTreeManager;

            /// <summary>
            /// Provides result data for the result tree
            /// </summary>
            private readonly ResultDataProvider _dataProvider;
            private readonly ISessionExecutor _sessionExecutor;
            private readonly IAuthorization _authorization;

        /// <summary>
        /// The result manager which provides results from execution
        /// </summary>
        private IResultManager _resultManager;

            /// <summary>
            /// Summarizes the status of the protocol's capabilities. It is used to determine
            /// whether result steps can be added to the protocol or not
            /// </summary>
            private IResultRules _resultRules;

            /// <summary>
            /// Holds the information whether data was loaded for the first time.
            /// </summary>
            private bool _initialLoadDone;

            /// <summary>
            /// result module ribbon category.
            /// </summary>
            private CategoryModel _ribbon;

            /// <summary>
            /// stops recalculation
            /// </summary>
            private bool _isExecutionStarted;

            /// <summary>
            /// Process tree update
            /// </summary>
            private bool _treeUpdateRequest;
            private Brimerel.MIP.Reader.Domain.ISessionFacade _sessionFacade;

        private Boolean _preventResultSending;
        private Boolean _settingData;

        #endregion
        }
}
