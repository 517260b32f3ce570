/*
 * Each test first calls Run, which builds a session on simulator facades from one factory, lays
 * out a 96-well plate and adds an absorbance endpoint with a blank subtraction and a standard
 * curve chained under it. Run then executes the session and waits until all its data is saved. Run
 * fills the instance fields that the tests and Load read, so it must come first. Load passes the
 * finished session to a ResultDataProvider and returns its result data keyed by step id. The
 * export test instead builds the summary tree and reads the Excel bytes it returns.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.Client;
    using Brimerel.MIP.UI.SessionModule.General;
    using Brimerel.MIP.UI.SessionModule.Result;
    using Brimerel.MIP.UI.SessionModule.Result.Models;
    using Brimerel.MIP.UI.SessionModule.Result.Utilities;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels;
    using Brimerel.MIP.UI.SessionModule.Summary;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
    using ClosedXML.Excel;
    using Microsoft.Practices.Prism.Events;
    using Xunit;
    using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;
    using Model = Brimerel.MIP.UI.SessionModule.Result.Models.Result;

    /// <summary>
    /// What the result views and the Excel export read of a run on the simulated reader with blanks, standards and unknowns in
    /// duplicate, its blank subtraction and a four-parameter standard curve: the rows the engine gives, as the module's data provider loads them.
    /// </summary>
    public class ResultViewsTests
    {
        /// <summary>
        /// The same serial fetches the instrument, opens its connection and binds the execution
        /// engine, so all three calls reach one simulated reader.
        /// </summary>
        private const string Serial = "SIM-MM-0001";

        /// <summary>
        /// A fresh GUID per test instance gives each run its own storage folder, so runs never
        /// share session files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ResultViewsTests " + Guid.NewGuid());

        /// <summary>
        /// The one group is put on the layout, on every pipetted sample and on the curve step; the
        /// curve's row dictionaries are keyed by its Id.
        /// </summary>
        private readonly SampleGroup group = new SampleGroup { Id = Guid.NewGuid(), Name = "Group 1" };

        /// <summary>
        /// This field and the ones below stay unset until Run has finished.
        /// </summary>
        private FacadeFactory factory;

        private ISessionFacade facade;

        private ILayoutManager layout;

        private Session session;

        /// <summary>
        /// The key under which Load's dictionary holds the measurement step's results.
        /// </summary>
        private Guid measurementId;

        /// <summary>
        /// The id AddStep returns for the standard curve; it keys the curve's calculation in Load's
        /// result.
        /// </summary>
        private Guid curveId;

        /// <summary>
        /// U1 and U2, each pipetted into two side-by-side wells.
        /// </summary>
        private Sample[] unknowns;

        [Fact]
        public async Task AMeasuredRowGivesItsSampleWavelengthAndValueThroughTheResultModel()
        {
            await this.Run();

            // Well (2, 3) is the first of U1's two wells, so Single finds exactly one result
            // there.
            var result = (await this.Load())[this.measurementId].Results.Single(r => r.WellCoordinate.X == 2 && r.WellCoordinate.Y == 3);

            // The raw reading that the execution saved for the same step and well; the result
            // model must pass it through unchanged.
            var measured = this.session.MeasurementValues.Single(v => v.StepID == this.measurementId && v.WellX == 2 && v.WellY == 3);
            // The 450 comes from the single filter that Run adds to the measurement.
            Assert.Equal(new object[] { "U1", 450, measured.MeasurementValue }, new[] { result.Sample.Data, result.Wavelength.Data, result.MeasurementValue.Data });
        }

        [Fact]
        public async Task AStandardCurvesGroupHoldsTheStandardsReplicatesAndTheUnknownsWithTheirAverages()
        {
            await this.Run();

            var curve = (IStandardCurveCalculation)(await this.Load())[this.curveId].Calculation;

            // The standards' replicates are the rows the curve view's group reads (Raw), one pair per standard beside its average.
            var standards = curve.StandardRows[this.group.Id];
            // Seven standards in two wells each give 14 replicate rows; rows without a well are
            // not counted.
            Assert.Equal(14, standards.Count(r => r.RowType == CurveFitRowType.Raw && r.Sample.SampleType == SampleType.Standard && r.Well != null));
            // One average row per standard, so 7.
            Assert.Equal(7, standards.Count(r => r.RowType == CurveFitRowType.Average));

            // The unknowns' replicates are the rows the group (Reps) and the summary's graph (Target) read; their averages come apart.
            var targets = curve.TargetRows[this.group.Id].Where(r => r.Sample.SampleType == SampleType.Unknown).ToList();
            var replicates = targets.Where(r => r.RowType == CurveFitRowType.Reps).ToList();
            // The Reps rows and the Target rows must be the same rows in the same order.
            Assert.Equal(replicates, targets.Where(r => r.RowType == CurveFitRowType.Target));
            // Two unknowns times two wells gives 4 replicates.
            Assert.Equal(4, replicates.Count);
            foreach (var unknown in this.unknowns)
            {
                var average = (CurveFitAverageRow)targets.Single(r => r.RowType == CurveFitRowType.Average && r.Sample.Id == unknown.Id);
                // The average row's AVG must equal the mean of its two replicates' values to 9
                // decimal places.
                Assert.Equal(replicates.Where(r => r.Sample.Id == unknown.Id).Average(r => r.ParentValue), average.AVG, 9);
                // The four-parameter fit has to yield a concentration for each unknown, not NaN.
                Assert.False(double.IsNaN(average.FittedConcentration));
            }
        }

        [Fact]
        public async Task TheCurveStepsGridColumnsNameTheResultMembersThatCarryItsRowsValues()
        {
            await this.Run();
            var curve = (IStandardCurveCalculation)(await this.Load())[this.curveId].Calculation;
            var step = this.session.Protocol.ResultSteps.Single(s => s.Id == this.curveId);

            // The curve group's grid as GridViewModelBase.Reload builds it: the step's columns over the Result of an unknown's replicate row.
            var row = curve.TargetRows[this.group.Id].First(r => r.RowType == CurveFitRowType.Reps && r.Sample.Id == this.unknowns[0].Id);
            // The row turns itself into the same Result model that the grid shows, built from the
            // layout's samples and the curve step.
            var result = row.CreateResult(this.session.PlateLayout, this.session.PlateLayout.GetAllSamples(true), step, null, null, false, false);
            // The grid gets a one-row collection and the unit " mg/l"; its Settings hold the
            // columns derived from the step.
            var grid = new ResultsGridViewModel(null, Guid.NewGuid(), step, new ObservableRangeCollection<Model> { result }, null, null, " mg/l", null);

            // Each shown column has a header and binds the member of the row that its field name names, as the grid's cells read it; the concentration is read as a Concentration column reads it.
            var members = TypeDescriptor.GetProperties(typeof(Model));
            // TypeDescriptor returns null for a name with no matching property, so every visible
            // column must name a real member of the Result model.
            Assert.All(grid.Settings.Columns.Where(c => c.IsVisible), c => Assert.NotNull(members[c.FieldName]));
            Assert.All(grid.Settings.Columns.Where(c => c.IsVisible), c => Assert.NotEmpty(c.Header));
            // Members holding a BaseData are unwrapped to their Data, as a cell shows it; plain
            // members are read as they are.
            Func<ColumnSettings, object> cell = c => members[c.FieldName].GetValue(result) is BaseData data ? data.Data : members[c.FieldName].GetValue(result);
            Func<CalculationDataType, object> column = type => cell(grid.Settings.Columns.Single(c => c.DataType == type));
            // Expected values: U1's name, 450 nm, the replicate's value, iteration 1 of a single
            // endpoint read, and the fitted concentration.
            Assert.Equal(
                new object[] { "U1", 450, row.ParentValue, 1, row.FittedConcentration },
                new[] { column(CalculationDataType.Sample), column(CalculationDataType.Wavelength), column(CalculationDataType.MeasurementValue), column(CalculationDataType.Iteration), cell(new ColumnSettings(CalculationDataType.Concentration, 0)) });
        }

        [Fact]
        public async Task AnExcelExportOfTheCurveStepWritesTheBlanksNaNAsText()
        {
            await this.Run();
            // Loads the application-wide settings singleton from the factory's settings facade
            // before the summary export is built.
            ApplicationSettingsSingleton.Instance.OnAppSettingsUpdated(this.factory.GetSettingsFacade(string.Empty), new GenericEvent<bool> { Success = true });
            var summary = new SummaryTreeManager(this.session, this.facade, null, new EventAggregator(), this.session.Id, (c, f, a, g, l, t) => { }, null, e => { }, null);
            // The tree must exist before GetExportData can export a step from it.
            summary.CreateTree();

            // Exports only the curve step as an Excel workbook.
            var export = await summary.GetExportData(ExportCommand.ExportExcelWorkbook, exportView: true, stepId: this.curveId, exportList: true);

            Assert.True(export.Success, export.Message);
            using (var book = new XLWorkbook(new MemoryStream(export.SessionExportData)))
            {
                // The blanks' NaN must land in a cell typed as text with the string "NaN", not as
                // a number.
                Assert.Contains(book.Worksheets.SelectMany(s => s.CellsUsed()), c => c.DataType == XLDataType.Text && c.GetString() == "NaN");
            }
        }

        /// <summary>Lays out blanks in A1:A2, standards 0.5 to 32 in rows B to H and unknowns in D3:D4 and F3:F4, and runs an absorbance endpoint at 450 nm with blank subtraction and a standard curve under it.</summary>
        private async Task Run()
        {
            // The factory keeps its data in this folder, so the folder must exist first.
            Directory.CreateDirectory(this.folder);
            this.factory = new FacadeFactory(null, null, this.folder);
            this.facade = this.factory.GetSessionFacade(null);
            var instruments = (SimulatedInstrumentFacade)this.factory.GetInstrumentFacade();
            // Zero delay lets the simulated instrument and execution answer at once instead of
            // waiting.
            instruments.DelayMilliseconds = 0;
            var execution = (SimulatedExecutionFacade)this.factory.GetExecutionFacade(null);
            execution.DelayMilliseconds = 0;
            this.session = new Session { Id = Guid.NewGuid(), Name = "Run.skax", Instrument = await instruments.GetInstrument(Serial) };
            // The group must be on the layout before AddSample assigns samples to it.
            this.session.PlateLayout.SampleGroups.Add(this.group);

            this.layout = this.facade.GetLayoutManager();
            // EditLayout opens the session's layout for editing; the template and samples below go
            // through the manager.
            this.layout.EditLayout(this.session);
            this.layout.SetTemplate(this.layout.GetSelectablePlateTemplates(await this.facade.GetPlateTemplates()).Single(t => t.WellCount == 96));
            var plate = this.layout.Plates.Single();
            // Each call fills two horizontally adjacent wells, (x, y) and (x + 1, y), with one
            // sample, so every sample is measured in duplicate.
            Func<int, int, SampleType, string, decimal, Sample> pipette = (x, y, type, name, concentration) =>
                this.layout.AddSample(plate.Id, new WellCoordinate(x, y), new WellCoordinate(x + 1, y), new[] { this.group }, type, name, concentration, 1, "mg/l", false, null);
            pipette(0, 0, SampleType.Blank, "Blank", 0);
            for (var row = 1; row < 8; row++)
            {
                // 0.25 × 2^row gives 0.5 at row 1 up to 32 at row 7, doubling each row.
                pipette(0, row, SampleType.Standard, "S" + row, 0.25m * (1 << row));
            }

            this.unknowns = new[] { pipette(2, 3, SampleType.Unknown, "U1", 0), pipette(2, 5, SampleType.Unknown, "U2", 0) };

            var steps = this.facade.GetProtocolManager(this.session.Protocol, this.facade.GetProtocolRules(this.session));
            // AddStep returns the new step's id, which GetProtocolStep resolves to the domain
            // step.
            var measurement = (PhotometricFilterMeasurementStep)this.session.Protocol.GetProtocolStep(steps.AddStep(StepType.AbsorbanceEndpointMeasurement, "Absorbance", Guid.Empty, Guid.Empty));
            measurement.Filters.Add(new PhotometricFilter { FilterPosition = 2, Wavelength = 450 });
            this.measurementId = measurement.Id;
            var results = this.facade.GetResultManager(this.session.Protocol, this.facade.GetResultRules(this.session));
            // The blank subtraction sits under the measurement and the curve under the
            // subtraction, so the curve works on blanked values.
            this.curveId = results.AddStep(StepType.ResultStandardCurve, "Curve", results.AddStep(StepType.ResultBlankSubtract, "Blanked", measurement.Id));
            var curve = (StandardCurveStep)this.session.Protocol.ResultSteps.Single(s => s.Id == this.curveId);
            curve.FitType = CurveFitTypes.FourPLogistic;
            curve.SampleGroups.Add(this.group);

            var saved = new TaskCompletionSource<bool>();
            // The handler is attached before execution starts so a quick save cannot be missed.
            execution.AllDataSaved += (s, e) => saved.TrySetResult(true);
            await instruments.InitializeConnection(Serial);
            await execution.SetEngine(Serial);
            // Only the measurement step is prepared for the run.
            Assert.True(await execution.ExecuteSessionPrepare(this.session, new List<Guid> { measurement.Id }));
            this.session.ExecutionStart = DateTime.UtcNow;
            Assert.True(execution.ExecuteSession(this.session));
            // Waits up to 10 s; if the delay wins, Assert.Same fails instead of the test hanging.
            Assert.Same(saved.Task, await Task.WhenAny(saved.Task, Task.Delay(10000)));
            await execution.ReleaseEngine();
        }

        /// <summary>Recalculates through the facade into the module's data provider and returns its result data by step.</summary>
        private async Task<IDictionary<Guid, ResultData>> Load()
        {
            var loaded = new TaskCompletionSource<IDictionary<Guid, ResultData>>();
            // The provider gets its own simulated execution facade, apart from the one that ran
            // the session.
            var provider = new ResultDataProvider(this.session, this.facade, new SimulatedExecutionFacade(new SimulatedInstrumentFacade()), this.layout);
            // The handler is attached before LoadAllResults so the event cannot fire unobserved.
            provider.ResultsLoaded += (s, data) => loaded.TrySetResult(data);
            provider.LoadAllResults(true);
            // As in Run, a 10 s timeout turns a missing ResultsLoaded event into a failure.
            Assert.Same(loaded.Task, await Task.WhenAny(loaded.Task, Task.Delay(10000)));
            return await loaded.Task;
        }
    }
}
