namespace Brimerel.MIP.UI.SessionModule.Result
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.SessionModule.Result.Utilities;

    using Result = Brimerel.MIP.UI.SessionModule.Result.Models.Result;

    /// <summary>
    /// Result Data Provider
    /// </summary>
    public class ResultDataProvider : IDisposable
    {
        /// <summary>
        /// Session facade performing the result calculations
        /// </summary>
        private readonly Brimerel.MIP.Reader.Domain.ISessionFacade _sessionFacade;

        /// <summary>
        /// Subscription to the runtime measurement responses
        /// </summary>
        private readonly IDisposable _responsesObservable;

        /// <summary>
        /// Subscription to the runtime run logs
        /// </summary>
        private readonly IDisposable _runlogObservable;

        /// <summary>
        /// Result rules
        /// </summary>
        private IResultRules _resultRules;

        /// <summary>
        /// Current session
        /// </summary>
        private Session _session;

        /// <summary>
        /// Indicates whether results are being loaded
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Is UI loaded with calculated results
        /// </summary>
        private bool _initial = true;

        /// <summary>
        /// Thread save queue of pending recalculation results
        /// </summary>
        private ConcurrentQueue<Action> _pendingRecalculations = new ConcurrentQueue<Action>();

        /// <summary>
        /// Object lock for result recalculation
        /// </summary>
        private object _recalcLock = new object();

        /// <summary> Initializes a new instance of the <see cref="ResultDataProvider"/> class. </summary>
        public ResultDataProvider(Session session, Brimerel.MIP.Platform.Domain.ISessionFacade sessionFacade, IExecutionFacade executionFacade, ILayoutManager layoutManager)
        {
            _session = session;

            // The cast throws InvalidCastException if the facade given is not the reader variant.
            _sessionFacade = (Brimerel.MIP.Reader.Domain.ISessionFacade)sessionFacade;
            _sessionFacade.RecalculateResultsEvent += _sessionFacade_RecalculateResultsEvent;
            this.LayoutManager = layoutManager;
            if (!_session.IsExecuted)
            {
                // Responses without measurement data are discarded. The rest are batched in 100 ms
                // windows, and empty windows are dropped, so handlers are not called on idle
                // ticks.
                _responsesObservable =
                    executionFacade.Responses.Where(resp => resp.MeasurementData != null).Select(resp => resp.MeasurementData).Buffer(TimeSpan.FromMilliseconds(100)).Where(
                        resps => resps.Count > 0).Subscribe(OnRuntimeMeasurementDataReceived);

                // Run logs use the same 100 ms batching and also skip empty windows.
                _runlogObservable =
                    executionFacade.RunLogDatas.Buffer(TimeSpan.FromMilliseconds(100)).Where(
                        resps => resps.Count > 0).Subscribe(OnRuntimeRunLogDataReceived);
            }
        }

        /// <summary> Finalizes an instance of the <see cref="ResultDataProvider"/> class. </summary>
        ~ResultDataProvider()
        {
            // The finalizer path releases nothing; subscriptions and the facade event are only
            // released by an explicit Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Raised when the results have been loaded
        /// </summary>
        public event EventHandler<IDictionary<Guid, ResultData>> ResultsLoaded;

        /// <summary>
        /// GUI event handler for reciving measured data
        /// </summary>
        public event EventHandler<ResultEventArgs> ResultsReceived;

        /// <summary>
        /// Measured Run Log Event Handler
        /// </summary>
        public event EventHandler<IList<ExecutionLog>> RunLogsReceived; 

        #region Managed Properties

        /// <summary>
        /// Gets a value indicating whether can calculate.
        /// </summary>
        public bool CanCalculate
        {
            get
            {
                return _session.IsExecuted;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether initial load done.
        /// </summary>
        public bool InitialLoadDone { get; set; }

        /// <summary>
        /// Gets a value indicating whether loading.
        /// </summary>
        public bool Loading
        {
            get { return _loading; }
        }

        /// <summary>
        /// Gets or sets the result rules.
        /// </summary>
        public IResultRules ResultRules
        {
            get
            {
                return _resultRules;
            }

            set
            {
                _resultRules = value;
            }
        }

        /// <summary>
        /// Gets or sets the layout manager.
        /// </summary>
        public ILayoutManager LayoutManager { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use simple results.
        /// </summary>
        public bool UseSimpleResults { get; set; }

        #endregion

        /// <summary>
        /// Idispose function
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary> Sets the session. </summary>
        public void SetSession(Session session)
        {
            _session = session;
        }

        /// <summary>
        /// Load all results
        /// </summary>
        /// <param name="initial">Initial value for result provider</param>
        public void LoadAllResults(bool initial = false)
        {
            // The initial flag is stored even when a load is already running, so it can change how
            // the running load finishes.
            _initial = initial;

            // A load requested while another is running is dropped, not queued as Recalculate
            // does.
            if (_loading)
            {
                return;
            }

            _loading = true;

            // An empty requester means every step; ParseResultTree then gets no filter.
            _sessionFacade.RecalculateResults(_session, default(Guid), true, false);
        }

        /// <summary>
        /// Recalculate results in UI
        /// </summary>
        /// <param name="type">Recalculation type</param>
        public void Recalculate(Guid requesterId = default(Guid),
            RecalculationType type = RecalculationType.Undefined,
            bool bypassActualCalculation = false)
        {
            // full recalculation if undefinied or all nodes 
            bool forceFullRecalc = (type == RecalculationType.Undefined || type == RecalculationType.AllAboveAffectedSteps);
            // full recalculation if user set protocol is affected, or evaluation has changed
            if (type == RecalculationType.AffectedUserSetProtocolByEvaluationChange || type == RecalculationType.AffectedSelectedUserSetProtocol)
            {
                forceFullRecalc = true;
            }

            // if loading is ongoing for any results, queue the recalc
            if (_loading)
            {
                // The arguments are captured now and run later, after the current parse completes;
                // each finished parse runs only one queued request.
                _pendingRecalculations.Enqueue(() => _sessionFacade.RecalculateResults(_session, requesterId, forceFullRecalc, bypassActualCalculation));
                return;
            }

            // Cleared at the end of ParseResultTree or when the parse fails, so a recalculation that
            // never raises the facade event leaves loading set and later requests queue up forever.
            _loading = true;
            _sessionFacade.RecalculateResults(_session, requesterId, forceFullRecalc, bypassActualCalculation);
        }

        /// <summary>
        /// Get guids for items to recalculate
        /// </summary>
        /// <param name="requesterId">For the node id</param>
        /// <returns>Returns guids</returns>
        public async Task<IEnumerable<Guid>> GetItemsToRecalculate(Guid requesterId)
        {
            return await _sessionFacade.GetItemsToRecalculate(_session, requesterId);
        }

        /// <summary>
        /// Disable value in results
        /// </summary>
        /// <param name="resultId">Result Id</param>
        /// <param name="disabled">Boloean to indcate if the result is disbale</param>
        /// <returns>Object type containing the results</returns>
        public async Task<object> SetResultsDisable(List<Guid> resultId, bool disabled)
        {
            // deleting points from raw data breaks the "save only changes" functionality, perform a full save
            _session.IsDirty = true;
            return await _sessionFacade.SetResultDisable(_session, resultId, disabled);
        }

        /// <summary> Parse Result Tree. </summary>
        private async Task ParseResultTree(bool skipRaw, ResultTree resultTree, IEnumerable<Guid> nodesToCalculate)
        {
            var results = new ConcurrentDictionary<Guid, ResultData>();
            if (resultTree != null)
            {
                // Each tree root is walked in parallel, so results go into a concurrent dictionary
                // keyed by step id; for a duplicate step id the first entry wins.
                var task = new Task(() =>
                {
                    resultTree.TraverseTreeRootsParallel(n =>
                    {
                        // A null filter means every node; otherwise nodes whose step is not listed
                        // are skipped.
                        if (nodesToCalculate != null && !nodesToCalculate.Contains(n.Step.Id))
                        {
                            return;
                        }

                        var resultData = CreateResultNodeResultsData(n, _session.PlateLayout, skipRaw);
                        if (resultData != null)
                        {
                            results.TryAdd(resultData.StepId, resultData);
                        }
                    });
                });

                task.Start(TaskScheduler.Default);

                await task;
            }

            if (ResultsLoaded != null)
            {
                ResultsLoaded(this, results);
            }

            Action pending;
            if (_pendingRecalculations.TryDequeue(out pending))
            {
                // The next queued recalculation starts with loading still set, so new requests
                // keep queuing behind it.
                pending();
            }
            else
            {
                // Loading clears only when nothing is queued; InitialLoadDone turns true once,
                // after the first such idle point following an initial load.
                _loading = false;
                if (_initial)
                {
                    _initial = false;
                    this.InitialLoadDone = true;
                }
            }
        }

        /// <summary> The recalculate results event. </summary>
        private async void _sessionFacade_RecalculateResultsEvent(object sender, GenericEvent<RecalculateResponse> e)
        {
            ResultTree resultTree = e.Result != null ? e.Result.ResultTree as ResultTree : null;
            IEnumerable<Guid> nodesToRecalculate = null;
            if (e.Result != null)
            {
                if (e.Result.Requester != default(Guid))
                {
                    nodesToRecalculate = await this.GetItemsToRecalculate(e.Result.Requester);
                }
            }

            var skipRaw = false;
            // Awaited so a failed parse is observed here and clears the loading flag.
            try
            {
                await ParseResultTree(skipRaw, resultTree, nodesToRecalculate);
            }
            catch (Exception)
            {
                Action pending;
                if (_pendingRecalculations.TryDequeue(out pending))
                {
                    pending();
                }
                else
                {
                    _loading = false;
                }
            }
        }

        /// <summary> Creates the result node results data. </summary>
        private ResultData CreateResultNodeResultsData(ResultTreeNode node, PlateLayout plateLayout, bool skipRaw = false)
        {
            if (node.Calculation == null)
            {
                return null;
            }

            // With skipRaw set, steps whose data includes raw measurements yield no entry; this
            // handler always passes false.
            if (skipRaw && node.Calculation.Item.ResultDataType.HasFlag(ResultDataType.RawMeasurements))
            {
                return null;
            }

            return new ResultData(node.Step, node.Calculation, plateLayout, this.ResultRules, this.LayoutManager);
        }

        /// <summary> runtime measurement data receive handler. </summary>
        /// <param name="list"> The list. </param>
        private void OnRuntimeMeasurementDataReceived(IList<IMeasurementData> list)
        {
            // Step groups are handled in parallel, so ResultsReceived fires on worker threads,
            // possibly at the same time; subscribers must marshal to the UI thread.
            Parallel.ForEach(list.GroupBy(x => x.StepID), group =>
            {
                // Results are built lazily: the function runs whenever a subscriber enumerates
                // them, and again on each enumeration.
                IEnumerable<Models.Result> results = group.Select(x => ResultUtilities.CreateSimpleResult(x, _session, ResultRules));
                Guid id = group.Key;

                if (ResultsReceived != null)
                {
                    var step = _session.GetProtocolStep(id);
                    ResultsReceived(this, new ResultEventArgs(results, id, step));
                }
            });
        }

        /// <summary> runtime run log data receive handler. </summary>
        /// <param name="runLogs"> The list. </param>
        private void OnRuntimeRunLogDataReceived(IList<ExecutionLog> runLogs)
        {
            if (RunLogsReceived != null)
            {
                RunLogsReceived(this, runLogs);
            }
        }

        /// <summary> The dispose. </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_responsesObservable != null)
                {
                    _responsesObservable.Dispose();
                }

                if (_runlogObservable != null)
                {
                    _runlogObservable.Dispose();
                }

                _sessionFacade.RecalculateResultsEvent -= _sessionFacade_RecalculateResultsEvent;
            }
        }
    }
}
