namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.Client;
    using Brimerel.MIP.UI.SessionModule.Result;
    using Xunit;
    using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;

    /// <summary>
    /// The whole job as the program joins its parts: a layout and protocol made through the session facade's managers, a run
    /// on the simulated reader, the results the module's data provider loads, and the saved file giving them again.
    /// </summary>
    public class RunToResultsTests
    {
        private const string Serial = "SIM-MM-0001";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "RunToResultsTests " + Guid.NewGuid());

        [Fact]
        public async Task ARunOnTheSimulatorGivesUnknownsTheirConcentrationsFromTheStandardCurveAndTheSavedFileGivesThemAgain()
        {
            Directory.CreateDirectory(this.folder);
            var factory = new FacadeFactory(null, null, this.folder);
            var facade = factory.GetSessionFacade(null);
            var instruments = (SimulatedInstrumentFacade)factory.GetInstrumentFacade();
            instruments.DelayMilliseconds = 0;
            var execution = (SimulatedExecutionFacade)factory.GetExecutionFacade(null);
            execution.DelayMilliseconds = 0;
            var group = new SampleGroup { Id = Guid.NewGuid(), Name = "Group 1" };
            var session = new Session { Id = Guid.NewGuid(), Name = "Run.skax", Instrument = await instruments.GetInstrument(Serial) };
            session.PlateLayout.SampleGroups.Add(group);

            // The layout as the editor pipettes it: blanks in A1:A2, standards 0.5 to 32 (doubling) in rows B to H, unknowns in D3:D4 and F3:F4.
            var layout = facade.GetLayoutManager();
            layout.EditLayout(session);
            layout.SetTemplate(layout.GetSelectablePlateTemplates(await facade.GetPlateTemplates()).Single(t => t.WellCount == 96));
            var plate = layout.Plates.Single();
            Func<int, int, SampleType, string, decimal, Sample> pipette = (x, y, type, name, concentration) =>
                layout.AddSample(plate.Id, new WellCoordinate(x, y), new WellCoordinate(x + 1, y), new[] { group }, type, name, concentration, 1, "mg/l", false, null);
            pipette(0, 0, SampleType.Blank, "Blank", 0);
            for (var row = 1; row < 8; row++)
            {
                var concentration = 0.25m * (1 << row);
                pipette(0, row, SampleType.Standard, "S" + concentration, concentration);
            }

            var unknowns = new[] { pipette(2, 3, SampleType.Unknown, "U1", 0), pipette(2, 5, SampleType.Unknown, "U2", 0) };

            // An absorbance endpoint at 450 nm, its blank subtraction and a four-parameter standard curve under that.
            var steps = facade.GetProtocolManager(session.Protocol, facade.GetProtocolRules(session));
            var measurement = (PhotometricFilterMeasurementStep)session.Protocol.GetProtocolStep(steps.AddStep(StepType.AbsorbanceEndpointMeasurement, "Absorbance", Guid.Empty, Guid.Empty));
            measurement.Filters.Add(new PhotometricFilter { FilterPosition = 2, Wavelength = 450 });
            var results = facade.GetResultManager(session.Protocol, facade.GetResultRules(session));
            var curveId = results.AddStep(StepType.ResultStandardCurve, "Curve", results.AddStep(StepType.ResultBlankSubtract, "Blanked", measurement.Id));
            var curve = (StandardCurveStep)session.Protocol.ResultSteps.Single(s => s.Id == curveId);
            curve.FitType = CurveFitTypes.FourPLogistic;
            curve.SampleGroups.Add(group);

            // The run as the session view model starts it.
            await instruments.InitializeConnection(Serial);
            await execution.SetEngine(Serial);
            Assert.DoesNotContain((await execution.RunPreExecutionChecks(session, facade.GetProtocolRules(session))).Select(i => i.Type), t => t == PreExecutionInformationType.Error);
            await execution.ReleaseEngine();
            var saved = new TaskCompletionSource<bool>();
            execution.AllDataSaved += (s, e) => saved.TrySetResult(true);
            await execution.SetEngine(Serial);
            Assert.True(await execution.ExecuteSessionPrepare(session, new List<Guid> { measurement.Id }));
            session.ExecutionStart = DateTime.UtcNow;
            Assert.True(execution.ExecuteSession(session));
            Assert.Same(saved.Task, await Task.WhenAny(saved.Task, Task.Delay(10000)));
            await execution.ReleaseEngine();

            // The simulator reads 2 c / (c + 4) above its blank (4 being the middle standard) and gives an unknown c = 4 × (0.25 + 0.15 × ((5 x + 11 y) mod 20)) by its first well x, y (from 0) on the first plate.
            var fitted = await FittedConcentrations(session, facade, layout, curveId, unknowns);
            Assert.InRange(fitted[0], 2.8 * 0.9, 2.8 * 1.1);
            Assert.InRange(fitted[1], 4.0 * 0.9, 4.0 * 1.1);

            var path = Path.Combine(this.folder, "Run.skax");
            Assert.True((await facade.SessionSaveAs(session, "Run", path)).Success);
            var read = SessionExtensionMethods.GetSession(path, true, true, true, true);
            var reopened = factory.GetSessionFacade(null);
            var readLayout = reopened.GetLayoutManager();
            readLayout.EditLayout(read);
            Assert.Equal(fitted, await FittedConcentrations(read, reopened, readLayout, curveId, unknowns));
        }

        /// <summary>Recalculates through the facade into the module's data provider and returns each unknown's mean fitted concentration.</summary>
        private static async Task<double[]> FittedConcentrations(Session session, ISessionFacade facade, ILayoutManager layout, Guid curveId, Sample[] unknowns)
        {
            var loaded = new TaskCompletionSource<IDictionary<Guid, ResultData>>();
            var provider = new ResultDataProvider(session, facade, new SimulatedExecutionFacade(new SimulatedInstrumentFacade()), layout);
            provider.ResultsLoaded += (s, data) => loaded.TrySetResult(data);
            provider.LoadAllResults(true);
            Assert.Same(loaded.Task, await Task.WhenAny(loaded.Task, Task.Delay(10000)));
            var curve = (IStandardCurveCalculation)(await loaded.Task)[curveId].Calculation;
            var group = curve.TargetRows.Single().Value;
            return unknowns.Select(u => group.Where(r => r.Sample.Id == u.Id).Average(r => r.FittedConcentration)).ToArray();
        }
    }
}
