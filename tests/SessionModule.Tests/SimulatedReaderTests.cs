/*
 * Runs sessions end to end on the simulated reader. The constructor builds a 96-well plate with
 * two standards, plus a kinetic loop around a two-filter absorbance step. PreCheck and Start then
 * drive SimulatedInstrumentFacade and SimulatedExecutionFacade through connect, engine, prepare
 * and execute. The tests watch the facades' events and a ResultDataProvider to check values,
 * iterations, the saved file, multipoint grid points, aborting during a pause, a rejected step in
 * the pre-run prompt, priming from the panel and a target temperature. Each test gets its own
 * session and facades, since xUnit builds a new instance for each test.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.Client;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Result;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using Microsoft.Practices.Prism.Events;
    using Moq;
    using Xunit;
    using ResultRow = Brimerel.MIP.UI.SessionModule.Result.Models.Result;

    /// <summary>
    /// The run and the instrument panel on the simulated reader with the real protocol rules, called in the order the
    /// session view model calls them.
    /// </summary>
    public class SimulatedReaderTests
    {
        /// <summary>
        /// This is the serial the instrument facade is asked for, and the panel test expects it to
        /// be the only one listed.
        /// </summary>
        private const string Serial = "SIM-MM-0001";

        /// <summary>
        /// A zero delay makes simulated operations finish at once; the prime test raises it to keep
        /// an operation running.
        /// </summary>
        private readonly SimulatedInstrumentFacade instruments = new SimulatedInstrumentFacade { DelayMilliseconds = 0 };
        private readonly SimulatedExecutionFacade execution;
        private readonly ProtocolRules rules;
        private readonly Session session;
        /// <summary>
        /// Two iterations double every count of measured values below.
        /// </summary>
        private readonly KineticLoopStep loop = new KineticLoopStep { Id = Guid.NewGuid(), Name = "Kinetic loop", Type = StepType.KineticLoop, LoopCount = 2, IterationInterval = TimeSpan.FromMinutes(1) };
        private readonly PhotometricFilterMeasurementStep absorbance;

        /// <summary>
        /// A 96-well plate with two standards (concentrations 1 and 4) in two wells each, and a kinetic loop of two
        /// iterations around an absorbance measurement at 450 and 620 nm, on the simulated multimode reader.
        /// </summary>
        public SimulatedReaderTests()
        {
            this.execution = new SimulatedExecutionFacade(this.instruments) { DelayMilliseconds = 0 };
            this.session = new Session { Id = Guid.NewGuid(), Name = "Run.skax", Instrument = this.instruments.GetInstrument(Serial).Result };
            this.rules = new ProtocolRules(this.session);
            var template = new PlateTemplate { Id = Guid.NewGuid(), Name = "96", Type = PlateTemplateType.Plate, WellCountX = 12, WellCountY = 8 };
            var plate = new Plate { Id = Guid.NewGuid(), Name = "Plate 1", PlateNumber = 1, PlateTemplate = template };
            // Fills the 12 by 8 template row by row; for example, index 13 gives X = 13 % 12 = 1
            // and Y = 13 / 12 = 1.
            for (var i = 0; i < template.WellCount; i++)
            {
                plate.Wells.Add(new Well { Id = Guid.NewGuid(), WellLocationX = i % 12, WellLocationY = i / 12 });
            }

            this.session.PlateLayout.DefaultPlateTemplate = template;
            this.session.PlateLayout.Plates.Add(plate);
            // S1 fills columns 0 and 1 of row 0, and S2 fills those of row 1, so each standard has
            // two replicate wells.
            Place(plate, new Sample { Id = Guid.NewGuid(), Name = "S1", SampleType = SampleType.Standard, Concentration = 1 }, 0);
            Place(plate, new Sample { Id = Guid.NewGuid(), Name = "S2", SampleType = SampleType.Standard, Concentration = 4 }, 1);

            this.absorbance = new PhotometricFilterMeasurementStep
            {
                Id = Guid.NewGuid(),
                Name = "Absorbance",
                Type = StepType.AbsorbanceEndpointMeasurement,
                Parent = this.loop,
                Filters = new List<PhotometricFilter> { new PhotometricFilter { FilterPosition = 2, Wavelength = 450 }, new PhotometricFilter { FilterPosition = 4, Wavelength = 620 } },
            };
            // The absorbance step follows its loop in this list, which is the order Start passes
            // to ExecuteSessionPrepare.
            this.session.Protocol.ProtocolSteps.AddRange(new ProtocolStep[] { this.loop, this.absorbance });
        }

        [Fact]
        public async Task ASessionWithTwoSamplesRunsItsValuesReachTheResultsAndTheSessionEndsExecuted()
        {
            var received = new ConcurrentQueue<ResultRow>();
            var logged = new ConcurrentQueue<ExecutionLog>();
            var iterations = new List<int>();
            // The provider is fed by the same execution facade that runs the session, and its two
            // events fill the queues below.
            var provider = new ResultDataProvider(this.session, ProtocolRulesTests.RealSessionFacade(), this.execution, null);
            provider.ResultsReceived += (s, e) => e.Results.ToList().ForEach(received.Enqueue);
            provider.RunLogsReceived += (s, e) => e.ToList().ForEach(logged.Enqueue);
            this.execution.CurrentLoopIteration += (s, e) => iterations.Add(e.Iteration);
            var saved = new TaskCompletionSource<bool>();
            // Records whether the session already counts as executed at the moment all data is
            // reported saved.
            this.execution.AllDataSaved += (s, e) => saved.TrySetResult(this.session.IsExecuted);

            Assert.Empty(await this.PreCheck());
            Assert.True(await this.Start());

            Assert.True(await Within(saved.Task));
            // Result rows and the closing log can still arrive after AllDataSaved, so this polls
            // for up to five seconds.
            Assert.True(SpinWait.SpinUntil(() => received.Count == 16 && logged.Any(l => l.Info == "Run completed."), 5000));
            Assert.True(this.session.State.HasFlag(SessionState.Executed) && this.session.ExecutionStart <= this.session.ExecutionEnd);
            Assert.Equal(16, this.session.MeasurementValues.Count);
            // The iteration event fires for 0 and 1, then once more with -1 after the loop.
            Assert.Equal(new[] { 0, 1, -1 }, iterations);

            // 2 samples x 2 replicates x 2 wavelengths x 2 iterations, each joined to its well by the module.
            Func<string, int, int, double> mean = (sample, wavelength, iteration) => received
                .Where(r => r.Iteration == iteration && (int)r.Wavelength.Data == wavelength && r.WellCoordinate.Y == (sample == "S1" ? 0 : 1))
                .Average(r => (double)r.MeasurementValue.Data);
            // Result rows count iterations from 1, while the stored values below use 0 for the
            // first. Here the higher standard reads higher at 450 nm, 450 nm reads above 620 nm,
            // and the second iteration reads above the first.
            Assert.True(mean("S2", 450, 1) > mean("S1", 450, 1) && mean("S1", 450, 1) > mean("S1", 620, 1));
            Assert.True(mean("S2", 450, 2) > mean("S2", 450, 1));
            // These are the two replicate wells of S1 at 450 nm in the first iteration.
            var replicates = this.session.MeasurementValues.Where(v => v.WellY == 0 && v.ExcitationWavelength == 450 && v.Iteration == 0).Select(v => v.MeasurementValue).ToList();
            Assert.NotEqual(replicates[0], replicates[1]);
            // The replicates differ but stay within 5% of each other; for example, 1.00 against
            // 0.97 gives a ratio of about 1.03.
            Assert.InRange(replicates[0] / replicates[1], 0.95, 1.05);
        }

        [Fact]
        public async Task TheRunIsInTheSessionsFileWhenAllDataSavedReachesTheModule()
        {
            // The module neither saves nor marks the session changed after a run: closing the tab would lose it.
            var path = Path.Combine(Path.GetTempPath(), "Run " + Guid.NewGuid() + ".skax");
            // With a loaded path set, the run is expected in this file, and the handler reads the
            // file back the moment AllDataSaved fires.
            this.session.SetLoadedPath(path);
            var saved = new TaskCompletionSource<Session>();
            this.execution.AllDataSaved += (s, e) => saved.TrySetResult(SessionExtensionMethods.GetSession(path, true, true, true, true));
            try
            {
                Assert.True(await this.Start());

                var read = await Within(saved.Task);
                Assert.True(read != null && read.State.HasFlag(SessionState.Executed) && read.IsExecuted);
                Assert.Equal(16, read.MeasurementValues.Count);
                Assert.False(this.session.IsDirty);
            }
            finally
            {
                // Deleted in finally, so a failed assertion leaves no file behind.
                File.Delete(path);
            }
        }

        [Fact]
        public async Task TheValuesOfAMultipointRunLandOnTheGridPointsOfTheirStepInTheResults()
        {
            // Three points across the well diameter, of which two grid points are listed for
            // measuring.
            this.absorbance.IsMultipoint = true;
            this.absorbance.WellDiameterPointCount = 3;
            this.absorbance.WellPoints = new List<WellGridPoint> { new WellGridPoint { X = 0, Y = 0 }, new WellGridPoint { X = 2, Y = 1 } };
            var facade = ProtocolRulesTests.RealSessionFacade();
            var received = new ConcurrentQueue<ResultRow>();
            // ResultRules is set from the facade for this session before the run starts.
            var provider = new ResultDataProvider(this.session, facade, this.execution, null) { ResultRules = facade.GetResultRules(this.session) };
            provider.ResultsReceived += (s, e) => e.Results.ToList().ForEach(received.Enqueue);

            Assert.True(await this.Start());

            // Two grid points double the 16 values to 32 rows.
            Assert.True(SpinWait.SpinUntil(() => received.Count == 32, 5000));
            Assert.Equal(new[] { "0:0", "2:1" }, received.Select(r => r.WellGridPointX + ":" + r.WellGridPointY).Distinct().OrderBy(p => p));
        }

        [Fact]
        public async Task AnAbortDuringAPauseStopsTheRunAndKeepsWhatWasMeasured()
        {
            // The pause has OrderNumber 1 and is added after the loop, so all 16 values exist by
            // the time it asks for the user's action.
            var pause = new PauseStep { Id = Guid.NewGuid(), Name = "Pause", Type = StepType.PauseControlDevice, UserAction = true, Message = "Add reagent", OrderNumber = 1 };
            this.session.Protocol.ProtocolSteps.Add(pause);
            var asked = new TaskCompletionSource<UserActionPackage>();
            this.execution.UserActionRequired += (s, e) => asked.TrySetResult(e.UserActionPackage);
            int aborted = 0, executed = 0;
            this.execution.SessionAborted += (s, e) => aborted++;
            this.execution.SessionExecuted += (s, e) => executed++;

            Assert.True(await this.Start());
            Assert.Equal("Add reagent", (await Within(asked.Task)).Message);
            this.session.State |= SessionState.AbortingInternal;
            // ContinueWith turns the abort task into a Task<bool> for Within, and it completes
            // whether or not the abort faulted.
            await Within(this.execution.Abort(AbortType.TrueAbort).ContinueWith(t => true));

            // There is exactly one abort event and no executed event, yet below the session counts
            // as both aborted and executed.
            Assert.Equal(new[] { 1, 0 }, new[] { aborted, executed });
            Assert.True(this.session.IsAborted && this.session.IsExecuted);
            Assert.Equal(16, this.session.MeasurementValues.Count);
            Assert.Equal(Severity.Warning, this.session.ExecutionLogs.Last().Severity);
            // After the abort, the simulator stays connected in its Initialized state.
            Assert.Equal(InstrumentState.Initialized, (await this.instruments.GetConnectedInstruments()).Single().State);
        }

        [Fact]
        public async Task AStepTheRulesRejectHoldsTheRunBackInThePrompt()
        {
            this.absorbance.Filters.Clear();
            // Both callbacks do nothing, and IsOpen is set as if the prompt were showing.
            var prompt = new PreExecutionPromptViewModel(b => { }, () => { }) { IsOpen = true };

            var infos = await this.PreCheck();
            prompt.Update(infos);

            Assert.Equal("The step Absorbance is not valid: Select a filter.", infos.Single(i => i.Type == PreExecutionInformationType.Error).Message);
            // An error entry disables Accept while retry stays allowed.
            Assert.False(prompt.AcceptCommand.CanExecute(null));
            Assert.True(prompt.IsRetryAllowed);
        }

        [Fact]
        public async Task ThePanelListsTheSimulatorOfItsTypeAndItsPrimeDialogPrimesAndAbortsThroughIt()
        {
            var panel = new InstrumentViewModel(this.session.Instrument.InstrumentType, new EventAggregator(), this.instruments, null, new Mock<ISessionExecutor>().Object, this.session.PlateLayout.DefaultPlateTemplate, this.rules, Guid.NewGuid());
            Assert.Equal(new[] { Serial }, panel.Instruments.Select(i => i.SerialNumber));

            // The panel's own procedure handler shows message boxes, which Mono can't load: it lets go of the facade first.
            panel.Close();
            Assert.True(await this.instruments.ConnectSimulator(Serial));
            var prime = new PrimeEmptyViewModel(b => { }, true, this.instruments, panel.Instruments.Single(), new EventAggregator());
            // The simulated reader offers two dispensers, and the first is selected for priming.
            Assert.Equal(2, prime.Dispensers.Count);
            prime.Dispensers[0].IsSelected = true;
            prime.ExecuteCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => !prime.IsPrimingOrEmptying, 5000));

            // A 60-second delay keeps the next prime running, so executing again while it runs
            // aborts it; the wait then ends when both flags drop.
            this.instruments.DelayMilliseconds = 60000;
            prime.ExecuteCommand.Execute(null);
            Assert.True(prime.IsPrimingOrEmptying);
            prime.ExecuteCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => !prime.IsPrimingOrEmptying && !prime.IsAborting, 5000));
        }

        [Fact]
        public async Task ATargetTemperatureAcceptedInThePanelsPopupIsReachedByTheReadingsThePanelShows()
        {
            Assert.True(await this.instruments.ConnectSimulator(Serial));
            var popup = new InstrumentTemperaturePopup(Guid.NewGuid());
            popup.Update(this.rules, false, 0);
            popup.IsTargetTemperatureSet = true;
            // This is the highest target the popup allows after Update with the real rules.
            popup.TargetTemperature = popup.MaxTargetTemperature;
            var readings = new ConcurrentQueue<double>();

            // As the panel does: the accepted value goes to the reader in tenths of a degree, and its temperature readings are shown.
            popup.ValuesChanged += (s, e) => this.instruments.ExecuteInstrumentProcedure(Serial, new ExtraDataUpdateProcedure(Convert.ToInt16(popup.TargetTemperature * 10)));
            using (this.instruments.Responses.Subscribe(r =>
            {
                // Only temperature responses from this reader count.
                if (r.Item1 == Serial && r.Item2.CommandType == CommandType.Temperatures)
                {
                    readings.Enqueue(r.Item2.IncubatorTemperature);
                }
            }))
            {
                popup.OkCommand.Execute(null);
                // Waits until an incubator reading equals the accepted target itself, not its
                // tenth-degree form.
                Assert.True(SpinWait.SpinUntil(() => readings.Contains((double)popup.MaxTargetTemperature), 5000));
            }
        }

        /// <summary>
        /// Gives each of the first two wells of the row its own replicate of the same sample.
        /// </summary>
        private static void Place(Plate plate, Sample sample, int row)
        {
            foreach (var well in plate.Wells.Where(w => w.WellLocationY == row && w.WellLocationX < 2))
            {
                well.Replicate = new ReaderReplicate { Id = Guid.NewGuid(), Sample = sample };
            }
        }

        /// <summary>Returns the task's result, failing when it takes longer than ten seconds.</summary>
        private static async Task<T> Within<T>(Task<T> task)
        {
            // WhenAny returns whichever task finishes first, so Same fails the test if the
            // ten-second delay wins. The second await then rethrows the task's exception if it
            // faulted.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }

        /// <summary>Connects the reader and runs the checks as the session view model does before a run.</summary>
        private async Task<IList<PreExecutionInformation>> PreCheck()
        {
            await this.instruments.InitializeConnection(Serial);
            await this.execution.SetEngine(Serial);
            var infos = await this.execution.RunPreExecutionChecks(this.session, this.rules);
            // Releasing the engine must succeed, and Start sets the engine again itself.
            Assert.True(await this.execution.ReleaseEngine());
            return infos;
        }

        /// <summary>Starts the run as the session view model does: the steps in tree order, then the start time.</summary>
        private async Task<bool> Start()
        {
            await this.instruments.InitializeConnection(Serial);
            await this.execution.SetEngine(Serial);
            // A failed prepare ends here with false, before any start time is set.
            if (!await this.execution.ExecuteSessionPrepare(this.session, this.session.Protocol.ProtocolSteps.Select(s => s.Id).ToList()))
            {
                return false;
            }

            // Set between prepare and execute, so the first test can compare it with the
            // ExecutionEnd that the run records.
            this.session.ExecutionStart = DateTime.UtcNow;
            // ExecuteSession reports at once whether the run started; the results follow later
            // through the facade's events.
            return this.execution.ExecuteSession(this.session);
        }
    }
}
