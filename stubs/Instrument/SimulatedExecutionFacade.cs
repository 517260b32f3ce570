// Stands in for the reader instrument and its execution engine, which these machines lack: the execution engine of a simulated reader.
namespace Brimerel.MIP.InstrumentSimulator
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>
    /// Runs a session's protocol on a simulated reader of a <see cref="SimulatedInstrumentFacade"/>: the steps in the
    /// prepared order on a background thread, loops repeated, pauses waiting for the user, one measured value per well,
    /// point, wavelength and iteration of every measurement step (see <see cref="SimulatedSignal"/>), the run log, and at
    /// the end the session marked executed with its raw values kept on <see cref="Session.MeasurementValues"/> and written to its file.
    /// </summary>
    public class SimulatedExecutionFacade : IExecutionFacade
    {
        #region Constants

        /// <summary>
        /// Time (ms) the reader takes to stop an aborted run. It is longer than the 100 ms in which the module batches the
        /// values it receives during a run, so that their last batch arrives before the aborted run is saved and reported.
        /// </summary>
        private const int StopMilliseconds = 200;

        #endregion

        #region Fields

        private readonly SimulatedInstrumentFacade instrumentFacade;
        private readonly object locker = new object();
        private readonly Subject<ExecutionResponse> responses = new Subject<ExecutionResponse>();
        private readonly Subject<ExecutionLog> runLogs = new Subject<ExecutionLog>();

        /// <summary>The serial number of the bound reader, or null.</summary>
        private string engine;

        /// <summary>The session and steps of the last <see cref="ExecuteSessionPrepare"/>.</summary>
        private Session preparedSession;
        private List<ProtocolStep> preparedSteps;

        /// <summary>The running run, or null.</summary>
        private Task run;
        private CancellationTokenSource cancel;

        /// <summary>The answer the run waits for while a pause step asks the user.</summary>
        private TaskCompletionSource<bool> userAction;

        #endregion

        /// <summary>Initializes a new instance of the <see cref="SimulatedExecutionFacade"/> class on the readers of an instrument service.</summary>
        public SimulatedExecutionFacade(SimulatedInstrumentFacade instrumentFacade)
        {
            this.instrumentFacade = instrumentFacade;
            this.DelayMilliseconds = 200;
        }

        #region Events

        /// <inheritdoc />
        public event EventHandler<SessionExecutedEventArgs> SessionExecuted;

        /// <inheritdoc />
        public event EventHandler<SessionAbortedEventArgs> SessionAborted;

        /// <inheritdoc />
        public event EventHandler<SessionAbortedEventArgs> QuitFromInstrument;

        /// <inheritdoc />
        public event EventHandler<UserActionEventArgs> UserActionRequired;

        /// <inheritdoc />
        public event EventHandler<ExecutionErrorEventArgs> ExecutionError;

        /// <inheritdoc />
        public event EventHandler<ExceptionEvent> ExceptionCaught;

        /// <inheritdoc />
        public event EventHandler<CommunicationMessageEventArgs> CommunicationError;

        /// <inheritdoc />
        public event EventHandler<EventArgs> AllDataSaved;

        /// <inheritdoc />
        public event EventHandler<StepStartedEventArgs> StepStarted;

        /// <inheritdoc />
        public event EventHandler<StepIterationChangedEventArgs> CurrentLoopIteration;

        #endregion

        #region Properties

        /// <summary>Gets or sets the pause (ms) between steps; a tenth of it passes between wells. Tests set 0.</summary>
        public int DelayMilliseconds { get; set; }

        /// <inheritdoc />
        public IObservable<ExecutionResponse> Responses
        {
            get { return this.responses; }
        }

        /// <inheritdoc />
        public IObservable<ExecutionLog> RunLogDatas
        {
            get { return this.runLogs; }
        }

        #endregion

        #region IExecutionFacade

        /// <inheritdoc />
        public Task SetEngine(string serialNumber)
        {
            lock (this.locker)
            {
                if (this.run == null)
                {
                    this.engine = serialNumber;
                }
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<bool> ReleaseEngine()
        {
            lock (this.locker)
            {
                if (this.engine == null)
                {
                    return Task.FromResult(true);
                }

                var connected = this.instrumentFacade.IsConnected(this.engine);
                if (this.run == null)
                {
                    this.engine = null;
                }

                return Task.FromResult(connected);
            }
        }

        /// <inheritdoc />
        public Task<IList<PreExecutionInformation>> RunPreExecutionChecks(Session session, IProtocolRules rules)
        {
            var infos = new List<PreExecutionInformation>();
            var serial = this.engine;
            if (serial == null || !this.instrumentFacade.IsConnected(serial))
            {
                infos.Add(Info(PreExecutionInformationType.Error, this.instrumentFacade.GetTranslatedErrorMessage(serial, SimulatorErrors.NotConnected, false)));
                return Task.FromResult<IList<PreExecutionInformation>>(infos);
            }

            if (!this.instrumentFacade.IsFree(serial))
            {
                infos.Add(Info(PreExecutionInformationType.Error, this.instrumentFacade.GetTranslatedErrorMessage(serial, SimulatorErrors.Busy, false)));
            }

            if (rules != null)
            {
                var errors = new List<ValidationError>();
                if (!rules.ValidateProtocolRoot(session.Protocol, errors))
                {
                    infos.Add(Info(PreExecutionInformationType.Error, Describe("The protocol is not valid", errors)));
                }

                foreach (var step in session.Protocol.ProtocolSteps)
                {
                    errors = new List<ValidationError>();
                    if (!rules.ValidateStep(step, errors))
                    {
                        infos.Add(Info(PreExecutionInformationType.Error, Describe(string.Format("The step {0} is not valid", step.Name), errors)));
                    }
                }
            }

            if (session.PlateLayout.Plates.All(p => p.IsEmpty()))
            {
                infos.Add(Info(PreExecutionInformationType.Error, "No plate of the layout holds a sample."));
            }

            infos.AddRange(this.GetWarnings(session, serial));
            return Task.FromResult<IList<PreExecutionInformation>>(infos);
        }

        /// <inheritdoc />
        public Task<bool> ExecuteSessionPrepare(Session session, List<Guid> protocolStepIds)
        {
            string serial;
            bool running;
            lock (this.locker)
            {
                serial = this.engine;
                running = this.run != null;
                if (!running && serial != null && this.instrumentFacade.IsFree(serial))
                {
                    var steps = protocolStepIds != null && protocolStepIds.Count > 0
                        ? protocolStepIds.Select(id => session.Protocol.GetProtocolStep(id)).Where(s => s != null).ToList()
                        : InTreeOrder(session.Protocol);
                    this.preparedSession = steps.Count > 0 ? session : null;
                    this.preparedSteps = steps;
                    if (steps.Count > 0)
                    {
                        // As the reader's engine does, the session acquires from the prepared run on (the layout locks on it).
                        session.State |= SessionState.Acquiring;
                    }

                    return Task.FromResult(steps.Count > 0);
                }
            }

            // Not prepared: a reader that is gone is reported; a busy one only refuses.
            if (!running && (serial == null || !this.instrumentFacade.IsConnected(serial)))
            {
                this.RaiseCommunicationError(serial);
            }

            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public bool ExecuteSession(Session session)
        {
            string serial;
            Task<Task> start;
            lock (this.locker)
            {
                if (this.run != null || session == null || this.preparedSession != session || this.engine == null || !this.instrumentFacade.IsFree(this.engine))
                {
                    return false;
                }

                serial = this.engine;
                var steps = this.preparedSteps;
                this.preparedSession = null;
                this.cancel = new CancellationTokenSource();
                var token = this.cancel.Token;
                if (!session.ExecutionStart.HasValue)
                {
                    session.ExecutionStart = DateTime.UtcNow;
                }

                start = new Task<Task>(() => this.Run(session, serial, steps, token));
                this.run = start.Unwrap();
            }

            this.instrumentFacade.SetRunning(serial, true);
            start.Start(TaskScheduler.Default);
            return true;
        }

        /// <inheritdoc />
        public Task Abort(AbortType abortType)
        {
            Task running;
            lock (this.locker)
            {
                running = this.run;
                if (running == null)
                {
                    return Task.CompletedTask;
                }

                this.cancel.Cancel();
            }

            return running;
        }

        /// <inheritdoc />
        public void HandlerUserAction(UserActionPackage package)
        {
            var waiting = this.userAction;
            if (waiting != null && package != null)
            {
                waiting.TrySetResult(package.Continue);
            }
        }

        #endregion

        #region The run

        /// <summary>Returns the protocol steps parents before children, siblings by their order.</summary>
        private static List<ProtocolStep> InTreeOrder(Protocol protocol)
        {
            var steps = new List<Step>();
            foreach (var root in protocol.ProtocolSteps.Where(s => s.Parent == null).OrderBy(s => s.OrderNumber))
            {
                protocol.GetChildren(root, steps, true, true, false);
            }

            return steps.Cast<ProtocolStep>().ToList();
        }

        private static PreExecutionInformation Info(PreExecutionInformationType type, string message)
        {
            return new PreExecutionInformation(type) { Message = message };
        }

        private static string Describe(string what, List<ValidationError> errors)
        {
            var messages = errors.Where(e => !string.IsNullOrEmpty(e.Message)).Select(e => e.Message).Distinct().ToList();
            return messages.Count == 0 ? what + "." : what + ": " + string.Join(" ", messages);
        }

        /// <summary>Returns the (excitation, emission) wavelengths a measurement step reads; absorbance uses the excitation side.</summary>
        private static List<Tuple<int, int>> GetWavelengths(MeasurementStep step)
        {
            var list = new List<Tuple<int, int>>();
            if (step is PhotometricFilterMeasurementStep)
            {
                list.AddRange((((PhotometricFilterMeasurementStep)step).Filters ?? new List<PhotometricFilter>()).OrderBy(f => f.FilterPosition).Select(f => Tuple.Create(f.Wavelength, 0)));
            }
            else if (step is PhotometricMultiWavelengthMeasurementStep)
            {
                list.AddRange(((PhotometricMultiWavelengthMeasurementStep)step).GetWavelengths().Select(w => Tuple.Create(w.Wavelength, 0)));
            }
            else if (step is PhotometricSpectrumMeasurementStep)
            {
                var scan = (PhotometricSpectrumMeasurementStep)step;
                list.AddRange(Scan(scan.StartWavelength, scan.EndWavelength, scan.StepSize).Select(w => Tuple.Create(w, 0)));
            }
            else if (step is FluorometricFilterMeasurementStep)
            {
                list.AddRange(((FluorometricFilterMeasurementStep)step).GetFilters().Select(f => Tuple.Create(f.ExcitationWavelength, f.EmissionWavelength)));
            }
            else if (step is FluorometricMultiWLMeasurementStep)
            {
                list.AddRange(((FluorometricMultiWLMeasurementStep)step).GetWavelengths().Select(w => Tuple.Create(w.ExcitationWavelength, w.EmissionWavelength)));
            }
            else if (step is TRFMultiWLMeasurementStep)
            {
                list.AddRange(((TRFMultiWLMeasurementStep)step).GetWavelengths().Select(w => Tuple.Create(w.ExcitationWavelength, w.EmissionWavelength)));
            }
            else if (step is FluorometricSpectrumMeasurementStep)
            {
                var scan = (FluorometricSpectrumMeasurementStep)step;
                list.AddRange(ScanPairs(scan.StartWavelength, scan.EndWavelength, scan.StepSize, scan.FixedWavelength, scan.FixedWavelengthType));
            }
            else if (step is TRFSpectrumMeasurementStep)
            {
                var scan = (TRFSpectrumMeasurementStep)step;
                list.AddRange(ScanPairs(scan.StartWavelength, scan.EndWavelength, scan.StepSize, scan.FixedWavelength, scan.FixedWavelengthType));
            }
            else if (step is LuminometricSpectrumMeasurementStep)
            {
                var scan = (LuminometricSpectrumMeasurementStep)step;
                list.AddRange(Scan(scan.StartWavelength, scan.EndWavelength, scan.StepSize).Select(w => Tuple.Create(0, w)));
            }
            else if (step is LuminometricMeasurementStep)
            {
                list.AddRange(((LuminometricMeasurementStep)step).GetFilters().Select(f => Tuple.Create(0, f.Wavelength)));
            }
            else if (step is TRFFilterMeasurementStep)
            {
                list.AddRange(((TRFFilterMeasurementStep)step).GetFilters().Where(f => f.EmissionFilter != null).Select(f => Tuple.Create(0, f.EmissionFilter.Wavelength)));
            }
            else if (step is AlphaFilterMeasurementStep)
            {
                list.AddRange(((AlphaFilterMeasurementStep)step).GetFilters().Select(f => Tuple.Create(0, f.Wavelength)));
            }

            // A reading without wavelengths (e.g. unfiltered luminescence) gives one value per well.
            if (list.Count == 0)
            {
                list.Add(Tuple.Create(0, 0));
            }

            return list;
        }

        private static IEnumerable<int> Scan(int start, int end, int stepSize)
        {
            var size = Math.Max(1, stepSize);
            for (var w = start; w <= end; w += size)
            {
                yield return w;
            }
        }

        private static IEnumerable<Tuple<int, int>> ScanPairs(int start, int end, int stepSize, int? fixedWavelength, WavelengthType? fixedType)
        {
            var held = fixedWavelength ?? 0;
            return Scan(start, end, stepSize).Select(w => fixedType == WavelengthType.Emission ? Tuple.Create(w, held) : Tuple.Create(held, w));
        }

        /// <summary>Returns the plate wells holding a sample, restricted to the given wells when there are any.</summary>
        private static List<Tuple<Plate, Well>> GetWells(Session session, Scope scope)
        {
            return session.PlateLayout.Plates.OrderBy(p => p.PlateNumber)
                .SelectMany(p => p.Wells.Where(w => w.GetFirstSample() != null).OrderBy(w => w.WellLocationY).ThenBy(w => w.WellLocationX).Select(w => Tuple.Create(p, w)))
                .Where(pw => scope.Wells == null || scope.Wells.Contains(Tuple.Create(pw.Item1.Id, pw.Item2.WellLocationX, pw.Item2.WellLocationY)))
                .ToList();
        }

        /// <summary>Runs the prepared steps and ends the run as executed, aborted or failed.</summary>
        private async Task Run(Session session, string serial, List<ProtocolStep> steps, CancellationToken token)
        {
            var context = new RunContext { Session = session, Serial = serial, Steps = steps, Token = token, Signal = new SimulatedSignal(session.PlateLayout) };
            var completed = false;
            try
            {
                this.Log(session, Guid.Empty, Severity.Ok, string.Format("Run started on {0}.", serial));
                await this.RunSteps(context, steps.Where(s => s.Parent == null || !steps.Contains(s.Parent)).ToList(), new Scope());
                completed = true;
            }
            catch (OperationCanceledException)
            {
                // The reader stops its measurement before the aborted run is saved and reported.
                await Task.Delay(StopMilliseconds);
            }
            catch (Exception exception)
            {
                this.Log(session, Guid.Empty, Severity.Error, exception.Message);
                var caught = this.ExceptionCaught;
                if (caught != null)
                {
                    caught(this, new ExceptionEvent { ErrorMessage = exception.Message, Exception = exception });
                }
            }

            // The values of the steps run replace those an earlier run of the same steps left.
            var ran = new HashSet<Guid>(steps.Select(s => s.Id));
            session.MeasurementValues.RemoveAll(v => ran.Contains(v.StepID));
            session.MeasurementValues.AddRange(context.Values);
            session.State = (session.State & ~SessionState.Acquiring) | SessionState.Acquired;
            session.ExecutionEnd = DateTime.UtcNow;
            if (completed)
            {
                session.State |= SessionState.Executed;
                this.Log(session, Guid.Empty, Severity.Ok, "Run completed.");
            }
            else
            {
                session.State |= SessionState.Aborted;
                this.Log(session, Guid.Empty, Severity.Warning, "Run aborted.");
            }

            // As the reader's engine does, the run is written to the session's file before AllDataSaved.
            this.SaveRun(session);

            lock (this.locker)
            {
                this.run = null;
                this.userAction = null;
            }

            this.instrumentFacade.SetRunning(serial, false);
            if (completed)
            {
                var executed = this.SessionExecuted;
                if (executed != null)
                {
                    executed(this, new SessionExecutedEventArgs());
                }

                var saved = this.AllDataSaved;
                if (saved != null)
                {
                    saved(this, EventArgs.Empty);
                }
            }
            else
            {
                var aborted = this.SessionAborted;
                if (aborted != null)
                {
                    aborted(this, new SessionAbortedEventArgs());
                }
            }
        }

        /// <summary>Runs steps in order, each with its children.</summary>
        private async Task RunSteps(RunContext context, List<ProtocolStep> steps, Scope scope)
        {
            foreach (var step in steps)
            {
                context.Token.ThrowIfCancellationRequested();
                await this.RunStep(context, step, scope);
                await Task.Delay(this.DelayMilliseconds, context.Token);
            }
        }

        private List<ProtocolStep> ChildrenOf(RunContext context, ProtocolStep parent)
        {
            return context.Steps.Where(s => s.Parent == parent).ToList();
        }

        /// <summary>Runs one step: raises StepStarted, logs it and does what its kind does.</summary>
        private async Task RunStep(RunContext context, ProtocolStep step, Scope scope)
        {
            var started = this.StepStarted;
            if (started != null)
            {
                started(this, new StepStartedEventArgs { DomainStepId = step.Id });
            }

            var session = context.Session;
            var measurement = step as MeasurementStep;
            var kinetic = step as KineticLoopStep;
            var wellLoop = step as WellLoopStep;
            var area = step as AreaDefinitionStep;
            var pause = step as PauseStep;
            var shake = step as ShakeStep;
            var dispense = step as DispenseStep;

            if (measurement != null)
            {
                await this.Measure(context, measurement, scope);
            }
            else if (kinetic != null)
            {
                await this.RunKineticLoop(context, kinetic, scope);
            }
            else if (wellLoop != null)
            {
                await this.RunWellLoop(context, wellLoop, scope);
            }
            else if (area != null)
            {
                // The area limits its steps to its wells (and to those of an enclosing area or block).
                var wells = scope.Wells;
                if (area.WellLocations.Count > 0)
                {
                    wells = new HashSet<Tuple<Guid, int, int>>(area.WellLocations.Where(l => l.Plate != null && l.Coordinate != null).Select(l => Tuple.Create(l.Plate.Id, l.Coordinate.X, l.Coordinate.Y)));
                    if (scope.Wells != null)
                    {
                        wells.IntersectWith(scope.Wells);
                    }

                    this.Log(session, step.Id, Severity.Ok, string.Format("Area of {0} wells.", wells.Count));
                }

                await this.RunSteps(context, this.ChildrenOf(context, step), new Scope { Wells = wells, Iteration = scope.Iteration, LoopStart = scope.LoopStart });
            }
            else if (pause != null)
            {
                await this.Pause(context, pause);
            }
            else if (shake != null)
            {
                var duration = shake.ShakeDuration ?? TimeSpan.Zero;
                this.Log(session, step.Id, Severity.Ok, string.Format("Shaking for {0}.", duration));
                context.ClockMilliseconds += duration.TotalMilliseconds;
            }
            else if (dispense != null)
            {
                var instrument = this.instrumentFacade.GetDescription(context.Serial);
                if (instrument.Dispensers.Any(d => d.Dispenser == dispense.Dispenser))
                {
                    this.Log(session, step.Id, Severity.Ok, string.Format("Dispensing {0} µl with dispenser {1}.", dispense.Volume, dispense.Dispenser));
                }
                else
                {
                    this.Log(session, step.Id, Severity.Error, this.instrumentFacade.GetTranslatedErrorMessage(context.Serial, SimulatorErrors.DispenserMissing, false));
                    var error = this.ExecutionError;
                    if (error != null)
                    {
                        error(this, new ExecutionErrorEventArgs { ErrorMessage = SimulatorErrors.DispenserMissing.ToString() });
                    }
                }
            }
            else
            {
                this.Log(session, step.Id, Severity.Ok, step is PlateOutStep ? "Plate out." : step is PlateInStep ? "Plate in." : "Done.");
                await this.RunSteps(context, this.ChildrenOf(context, step), scope);
            }
        }

        /// <summary>Measures every well of the scope holding a sample, at each point and wavelength of the step.</summary>
        private async Task Measure(RunContext context, MeasurementStep step, Scope scope)
        {
            var session = context.Session;
            var technology = step.Type.GetTechnologyType();
            var wavelengths = GetWavelengths(step);
            var multipoint = (step.IsMultipoint || step.IsFluoroSpotEquivalentMeasurement == true) && step.WellPoints.Count > 0;
            var points = multipoint ? step.WellPoints.ToList() : new List<WellGridPoint> { new WellGridPoint() };
            var readingMilliseconds = step.SamplingTime.HasValue ? step.SamplingTime.Value.TotalMilliseconds : 100;
            var wells = GetWells(session, scope);
            this.Log(session, step.Id, Severity.Ok, string.Format("Measuring {0} wells at {1} wavelength settings.", wells.Count, wavelengths.Count));

            foreach (var plateWell in wells)
            {
                context.Token.ThrowIfCancellationRequested();

                // A point is written as its offset (µm) from the well centre, a spot distance per grid step, as the result rules read it.
                var template = plateWell.Item1.PlateTemplate ?? session.PlateLayout.DefaultPlateTemplate;
                var gridSize = step.WellDiameterPointCount > 0 ? step.WellDiameterPointCount : WellGeometry.GetPointCount(template);
                var spotDistance = (double)(WellGeometry.GetWellDiameter(template) / (uint)gridSize);
                Func<int, int> offset = i => multipoint ? (int)Math.Round((i - ((gridSize - 1) / 2.0)) * spotDistance) : 0;
                for (var p = 0; p < points.Count; p++)
                {
                    foreach (var wavelength in wavelengths)
                    {
                        var kineticSeconds = scope.LoopStart.HasValue ? (context.ClockMilliseconds - scope.LoopStart.Value) / 1000.0 : (double?)null;
                        var data = new MeasurementData
                        {
                            ResultId = Guid.NewGuid(),
                            StepID = step.Id,
                            PlateId = plateWell.Item1.Id,
                            WellX = plateWell.Item2.WellLocationX,
                            WellY = plateWell.Item2.WellLocationY,
                            WellPointX = offset(points[p].X),
                            WellPointY = offset(points[p].Y),
                            Iteration = scope.Iteration,
                            ExcitationWavelength = wavelength.Item1,
                            EmissionWavelength = wavelength.Item2,
                            MeasurementValue = context.Signal.GetValue(technology, plateWell.Item1, plateWell.Item2, wavelength.Item1, wavelength.Item2, p, kineticSeconds),
                            RelativeMeasurementTime = context.ClockMilliseconds,
                        };
                        context.ClockMilliseconds += readingMilliseconds;
                        context.Values.Add(data);
                        this.responses.OnNext(new ExecutionResponse { MeasurementData = data });
                    }
                }

                await Task.Delay(this.DelayMilliseconds / 10, context.Token);
            }
        }

        /// <summary>Repeats the loop's children, each iteration starting at its interval, and reports the iterations.</summary>
        private async Task RunKineticLoop(RunContext context, KineticLoopStep loop, Scope scope)
        {
            var interval = loop.IterationInterval ?? TimeSpan.Zero;
            var timeLimited = !loop.LoopCount.HasValue;
            var count = loop.LoopCount
                ?? (loop.TotalDuration.HasValue && interval > TimeSpan.Zero ? (int)(loop.TotalDuration.Value.Ticks / interval.Ticks) + 1 : 1);
            var start = context.ClockMilliseconds;
            this.Log(context.Session, loop.Id, Severity.Ok, string.Format("Kinetic loop of {0} iterations.", count));
            for (var i = 0; i < count; i++)
            {
                context.Token.ThrowIfCancellationRequested();
                context.ClockMilliseconds = Math.Max(context.ClockMilliseconds, start + (i * interval.TotalMilliseconds));
                this.RaiseIteration(new StepIterationChangedEventArgs { IsKineticIterationChanged = true, Iteration = i, KineticLoopStepId = loop.Id, KineticLoopCount = count, IsKineticLoopTimeLimited = timeLimited });
                await this.RunSteps(context, this.ChildrenOf(context, loop), new Scope { Wells = scope.Wells, Iteration = i, LoopStart = start });
            }

            this.RaiseIteration(new StepIterationChangedEventArgs { IsKineticIterationChanged = true, Iteration = -1, KineticLoopStepId = loop.Id, KineticLoopCount = count, IsKineticLoopTimeLimited = timeLimited });
        }

        /// <summary>Runs the loop's children block by block of wells, and reports the blocks.</summary>
        private async Task RunWellLoop(RunContext context, WellLoopStep loop, Scope scope)
        {
            var size = Math.Max(1, (int)(loop.WellCount ?? 1));
            var wells = GetWells(context.Session, scope);
            var blocks = wells.Select((w, i) => new { w, i }).GroupBy(x => x.i / size, x => Tuple.Create(x.w.Item1.Id, x.w.Item2.WellLocationX, x.w.Item2.WellLocationY)).ToList();
            this.Log(context.Session, loop.Id, Severity.Ok, string.Format("Well loop of {0} blocks.", blocks.Count));
            for (var b = 0; b < blocks.Count; b++)
            {
                context.Token.ThrowIfCancellationRequested();
                this.RaiseIteration(new StepIterationChangedEventArgs { IsWellLoopIterationChanged = true, WellLoopIteration = b, WellLoopCount = blocks.Count, WellLoopStepId = loop.Id });
                await this.RunSteps(context, this.ChildrenOf(context, loop), new Scope { Wells = new HashSet<Tuple<Guid, int, int>>(blocks[b]), Iteration = scope.Iteration, LoopStart = scope.LoopStart });
            }

            this.RaiseIteration(new StepIterationChangedEventArgs { IsWellLoopIterationChanged = true, WellLoopIteration = -1, WellLoopCount = blocks.Count, WellLoopStepId = loop.Id });
        }

        /// <summary>Asks the module to pause (for the user or for the pause time) and waits for its answer; no answer to go on aborts.</summary>
        private async Task Pause(RunContext context, PauseStep pause)
        {
            var answer = new TaskCompletionSource<bool>();
            lock (this.locker)
            {
                this.userAction = answer;
            }

            this.Log(context.Session, pause.Id, Severity.Ok, pause.UserAction == true ? "Waiting for the user." : string.Format("Pausing for {0}.", pause.PauseTime ?? TimeSpan.Zero));
            var handler = this.UserActionRequired;
            if (handler != null)
            {
                var package = new UserActionPackage { Id = pause.Id, UserAction = pause.UserAction == true, Message = pause.Message, PauseTime = pause.PauseTime };
                handler(this, new UserActionEventArgs { UserActionPackage = package });
            }

            using (context.Token.Register(() => answer.TrySetCanceled()))
            {
                if (!await answer.Task)
                {
                    throw new OperationCanceledException();
                }
            }

            context.ClockMilliseconds += (pause.PauseTime ?? TimeSpan.Zero).TotalMilliseconds;
        }

        #endregion

        #region Helpers

        /// <summary>Returns the warnings of a run about to start: dispensers to prime, an incubator or gas atmosphere not ready.</summary>
        private IEnumerable<PreExecutionInformation> GetWarnings(Session session, string serial)
        {
            var dispensers = session.Protocol.ProtocolSteps.OfType<DispenseStep>().Select(d => d.Dispenser).Distinct().OrderBy(d => d).ToList();
            if (dispensers.Count > 0)
            {
                yield return Info(PreExecutionInformationType.Warning, string.Format("Prime dispenser {0} before the run.", string.Join(", ", dispensers)));
            }

            var instrument = this.instrumentFacade.GetDescription(serial);
            var info = this.instrumentFacade.GetInfo(serial);
            if (session.Protocol.MonitoringTemperature.HasValue)
            {
                var wanted = session.Protocol.MonitoringTemperature.Value / 10.0;
                if (Math.Abs(info.IncubatorTemperature - wanted) > 1)
                {
                    yield return Info(PreExecutionInformationType.Warning, string.Format("The incubator is at {0:0.0} °C; the protocol monitors {1:0.0} °C.", info.IncubatorTemperature, wanted));
                }
            }

            var gas = instrument.ExtraSettings;
            if (session.Protocol.CheckGasAtmosphere && gas.GasControlOxygenLevel == int.MinValue && gas.GasControlCarbonDioxideLevel == int.MinValue)
            {
                yield return Info(PreExecutionInformationType.Warning, "The protocol checks the gas atmosphere, but no gas target is set.");
            }
        }

        /// <summary>Adds a run log entry to the session and reports it.</summary>
        private void Log(Session session, Guid stepId, Severity severity, string text)
        {
            var entry = new ExecutionLog { EntryTime = DateTime.UtcNow, Severity = severity, StepId = stepId, Info = text };
            entry.FillViewData(session, null);
            session.ExecutionLogs.Add(entry);
            this.runLogs.OnNext(entry);
        }

        /// <summary>
        /// Writes the session with its run to its file; a session without a file, or a file that can't be written, is
        /// left marked changed, so that the module asks to save it.
        /// </summary>
        private void SaveRun(Session session)
        {
            var path = session.GetLoadedPath();
            try
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    File.WriteAllBytes(path, SessionSerializer.ToBytes(session));

                    return;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                this.Log(session, Guid.Empty, Severity.Error, string.Format("The run could not be written to {0}: {1}", path, e.Message));
            }

            session.IsDirty = true;
        }

        private void RaiseIteration(StepIterationChangedEventArgs args)
        {
            var handler = this.CurrentLoopIteration;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void RaiseCommunicationError(string serial)
        {
            var handler = this.CommunicationError;
            if (handler != null)
            {
                handler(this, new CommunicationMessageEventArgs { SerialNumber = serial, Type = CommunicationMessageType.InstrumentNotConnected, Message = this.instrumentFacade.GetTranslatedErrorMessage(serial, SimulatorErrors.NotConnected, false) });
            }
        }

        #endregion

        /// <summary>
        /// What the steps inside a loop or area share: the wells they measure (null: all), the kinetic iteration and the
        /// simulated time (ms) the kinetic loop started at.
        /// </summary>
        private class Scope
        {
            public HashSet<Tuple<Guid, int, int>> Wells { get; set; }

            public int Iteration { get; set; }

            public double? LoopStart { get; set; }
        }

        /// <summary>
        /// The state of a run: the steps, the measured values, the simulated time since the start (ms).
        /// </summary>
        private class RunContext
        {
            public RunContext()
            {
                this.Values = new List<MeasurementData>();
            }

            public Session Session { get; set; }

            public string Serial { get; set; }

            public List<ProtocolStep> Steps { get; set; }

            public CancellationToken Token { get; set; }

            public SimulatedSignal Signal { get; set; }

            public List<MeasurementData> Values { get; private set; }

            public double ClockMilliseconds { get; set; }
        }
    }
}
