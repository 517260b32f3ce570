/*
 * Builds a session by hand with one 12 by 8 plate, one sample group, measurement data and result
 * steps, runs the result calculation engine over it and checks each result's rows against values
 * worked out from the inputs. The helpers keep plate and data in step: AddSample adds one well per
 * reading at the next free column on row 0, and Endpoint gives its n-th reading column n, so
 * samples must be added in the same order as their readings are listed. AddMeasurement files
 * readings under a measurement step, AddResultStep hangs a result step under its parent, and most
 * tests then run the engine and look up the node of one step. xUnit builds a new instance per
 * test, so the session, plate and group start empty each time.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.Client;
    using Brimerel.MIP.UI.SessionModule.Result;
    using Xunit;

    /// <summary>
    /// The result calculation engine: the result views filled through the module's data provider,
    /// each result kind on known values, the rows the classification plate reads, the verdicts of a quality-control rule
    /// added from its template, incomplete settings and disabled replicates.
    /// </summary>
    public class ResultCalculationTests
    {
        private readonly SampleGroup group = new SampleGroup { Id = Guid.NewGuid(), Name = "G" };

        private readonly Session session = new Session { Id = Guid.NewGuid(), ExecutionEnd = DateTime.UtcNow };

        private readonly Plate plate = new Plate { Id = Guid.NewGuid(), Name = "Plate 1", PlateTemplate = new PlateTemplate { WellCountX = 12, WellCountY = 8 } };

        private readonly ResultCalculationEngine engine = new ResultCalculationEngine(System.IO.Path.GetTempPath());

        public ResultCalculationTests()
        {
            // Every sample joins this group in AddSample, so the group-based steps see all of
            // them.
            this.session.PlateLayout.Plates.Add(this.plate);
            this.session.PlateLayout.SampleGroups.Add(this.group);
        }

        [Fact]
        public async Task ResultViewsShowBlankSubtractedValuesAndStandardCurveConcentrations()
        {
            // Blanks 0.1; standards 1, 2, 4 read 0.3, 0.5, 0.9 (0.2 per unit after blanking); the unknown reads 0.7.
            var blank = this.AddSample("B", SampleType.Blank, 0, 0.1, 0.1);
            this.AddSample("S1", SampleType.Standard, 1, 0.3);
            this.AddSample("S2", SampleType.Standard, 2, 0.5);
            this.AddSample("S3", SampleType.Standard, 4, 0.9);
            var unknown = this.AddSample("U", SampleType.Unknown, 0, 0.7);
            // Six readings in AddSample order: wells 0 and 1 the blank, 2 to 4 the standards, 5
            // the unknown.
            var measurement = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(0.1, 0.1, 0.3, 0.5, 0.9, 0.7));
            var blanking = this.AddResultStep(new BlankSubtractionStep { Type = StepType.ResultBlankSubtract }, measurement);
            // The curve's parent is the blanking step, so it is fitted on blank-subtracted values.
            var curve = this.AddResultStep(new StandardCurveStep { Type = StepType.ResultStandardCurve, FitType = CurveFitTypes.Linear, SampleGroups = { this.group } }, blanking);
            var loaded = new TaskCompletionSource<IDictionary<Guid, ResultData>>();
            // The provider runs on the real session facade from ProtocolRulesTests and a simulated
            // execution facade over a simulated instrument; its last argument is null.
            var provider = new ResultDataProvider(this.session, ProtocolRulesTests.RealSessionFacade(), new SimulatedExecutionFacade(new SimulatedInstrumentFacade()), null);
            // The handler is attached before LoadAllResults so an event raised during that call is
            // not missed, and TrySetResult keeps a second raise from throwing.
            provider.ResultsLoaded += (s, results) => loaded.TrySetResult(results);

            provider.LoadAllResults(true);
            // The task completes when ResultsLoaded fires; the dictionary is keyed by result step
            // id.
            var data = await loaded.Task;

            var unknownResult = data[blanking.Id].Results.Single(r => r.SampleId == unknown.Id);
            // 0.7 - 0.1 gives 0.6 for the unknown, and each blank well ends at 0.
            Assert.Equal(0.6, (double)unknownResult.MeasurementValue.Data, 6);
            Assert.All(data[blanking.Id].Results.Where(r => r.SampleId == blank.Id), r => Assert.Equal(0, (double)r.MeasurementValue.Data, 6));
            var standardCurve = (IStandardCurveCalculation)data[curve.Id].Calculation;
            // After blanking the standards read 0.2, 0.4 and 0.8 for 1, 2 and 4, a line of slope
            // 0.2 through the origin, so the unknown's 0.6 fits to 3.0 and R squared is 1.
            Assert.Equal(3.0, standardCurve.TargetRows[this.group.Id].Single(r => r.Sample == unknown && r.RowType == CurveFitRowType.Target).FittedConcentration, 6);
            Assert.Equal(1.0, standardCurve.CurveFits[this.group.Id].RSquared, 6);
            Assert.Equal(new[] { 1.0, 2.0, 4.0 }, standardCurve.StandardRows[this.group.Id].OfType<CurveFitAverageRow>().Select(r => Math.Round(r.FittedConcentration, 6)));
        }

        [Fact]
        public void EachResultKindComputesItsRowsFromKnownValues()
        {
            // Endpoint values follow y = 2 - 2 / (1 + x / 2) for the standards 1, 2, 4, 8; the unknown (dilution 2) reads 1.0 and 1.2.
            this.AddSample("B", SampleType.Blank, 0, 0.1, 0.1);
            this.AddSample("S1", SampleType.Standard, 1, 2 / 3.0);
            this.AddSample("S2", SampleType.Standard, 2, 1.0);
            this.AddSample("S3", SampleType.Standard, 4, 4 / 3.0);
            this.AddSample("S4", SampleType.Standard, 8, 1.6);
            // Wells run blank 0 and 1, standards 2 to 5, the unknown 6 and 7; its dilution of 2
            // feeds the dilution step.
            var unknown = this.AddSample("U", SampleType.Unknown, 0, 1.0, 1.2);
            unknown.Dilution = 2;
            var endpoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(0.1, 0.1, 2 / 3.0, 1.0, 4 / 3.0, 1.6, 1.0, 1.2));
            // The kinetic data are three iterations in well 6 alone, rising 0.1 per iteration at
            // 1000 time units apart.
            var kinetic = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Enumerable.Range(0, 3).Select(i => Value(6, 0, 450, 0.1 + (0.1 * i), i, 1000 * i)));
            // Three wavelengths in well 6, the highest reading 0.9 at 450.
            var spectrum = this.AddMeasurement(new PhotometricSpectrumMeasurementStep { Type = StepType.AbsorbanceSpectrum }, new[] { Value(6, 0, 400, 0.2), Value(6, 0, 450, 0.9), Value(6, 0, 500, 0.4) });
            // Two points in well 6: 1.0 at point 0 and 3.0 at point 1.
            var multipoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement, IsMultipoint = true }, new[] { Value(6, 0, 450, 1.0), Value(6, 0, 450, 3.0, 0, 0, 1) });
            var variable = new FormulaVariable { Name = "x", Field = ResultField.Value };
            var blanking = this.AddResultStep(new BlankSubtractionStep { Type = StepType.ResultBlankSubtract }, endpoint);
            var dilution = this.AddResultStep(new DilutionCorrectionStep { Type = StepType.ResultDilutionFactor }, endpoint);
            // One result step of each kind keyed by its type; all sit under the endpoint except
            // the kinetic and graph steps under the kinetic data, the spectral under the spectrum
            // and the multipoint under the multipoint data.
            var steps = new Dictionary<StepType, Step>
            {
                { StepType.ResultBlankSubtract, blanking },
                { StepType.ResultStatistics, this.AddResultStep(new AverageSDCVStep { Type = StepType.ResultStatistics }, endpoint) },
                { StepType.ResultCalculation, this.AddResultStep(new BasicCalculationStep { Type = StepType.ResultCalculation, CalculationType = CalculationType.Multiplication, Factor = 2 }, endpoint) },
                { StepType.ResultDilutionFactor, dilution },
                { StepType.ResultReferenceWell, this.AddResultStep(new NormalizationStep { Type = StepType.ResultReferenceWell, B0 = this.plate.Wells[5].Replicate, IsRatio = true }, endpoint) },
                { StepType.ResultPathLengthCorrection, this.AddResultStep(new PathlengthCorrectionStep { Type = StepType.ResultPathLengthCorrection, PathLength = 0.5 }, endpoint) },
                { StepType.ResultStandardCurve, this.AddResultStep(new StandardCurveStep { Type = StepType.ResultStandardCurve, FitType = CurveFitTypes.FourPLogistic, SampleGroups = { this.group } }, endpoint) },
                { StepType.ResultDoseResponse, this.AddResultStep(new DoseResponseStep { Type = StepType.ResultDoseResponse, SampleGroups = { this.group }, EDValues = { new EDValue { Value = 50, Enabled = true } } }, endpoint) },
                { StepType.ResultKinetics, this.AddResultStep(new KineticReductionStep { Type = StepType.ResultKinetics, CalculationType = CalculationType.KineticReductionSingle, RateUnit = KineticRateUnit.PerSecond }, kinetic) },
                { StepType.ResultSpectral, this.AddResultStep(new SpectralReductionStep { Type = StepType.ResultSpectral, CalculationType = CalculationType.MaximumSingleWaveLength }, spectrum) },
                { StepType.ResultMultipoint, this.AddResultStep(new MultipointReductionStep { Type = StepType.ResultMultipoint, CalculationType = CalculationType.PassThrough }, multipoint) },
                { StepType.ResultQualityControl, this.AddResultStep(new QualityControlStep { Type = StepType.ResultQualityControl, QCItems = { new QCItem { QCSubject = QCSubject.Sample, XFactor = "[U SET]", Comparison = QCComparison.Between, LowerLimit = "0.5", UpperLimit = "1.1", TextPassed = "ok", TextFailed = "out" } } }, endpoint) },
                { StepType.ResultQualitative, this.AddResultStep(new ClassificationStep { Type = StepType.ResultQualitative, CutOffLimits = new List<CutoffLimit> { new CutoffLimit { CategoryName = "Neg" }, new CutoffLimit { CategoryName = "Pos", Formula = "[S2]", OrderNum = 1 } } }, endpoint) },
                { StepType.ResultUserDefinedEquation, this.AddResultStep(new CustomFormulaStep { Type = StepType.ResultUserDefinedEquation, Formula = "[x] * 10 + log(100)", Variables = { variable } }, endpoint) },
                { StepType.ResultMerge, this.AddResultStep(new MergeDataStep { Type = StepType.ResultMerge, Steps = new List<Step> { blanking, dilution } }, endpoint) },
                { StepType.ResultGraph, this.AddResultStep(new GraphStep { Type = StepType.ResultGraph, Wells = { new Well { WellLocationX = 6 } } }, kinetic) }
            };

            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, true, false);

            // Each measurement is a root; ToDictionary would throw on a repeated type, so this
            // also proves one node per kind, and the next check proves every kind got one.
            var nodes = tree.Roots.SelectMany(r => r.Children).ToDictionary(n => n.Step.Type, n => n.Calculation);
            Assert.Equal(steps.Keys.OrderBy(t => t), nodes.Keys.OrderBy(t => t));
            Assert.All(nodes.Values, c => Assert.Empty(c.Errors));
            // Both helpers read the unknown's rows in well 6, whose endpoint reading is 1.0; a7
            // requires a single row.
            Func<StepType, IEnumerable<ResultRow>> unknownRows = t => nodes[t].Item.ResultData.Where(r => r.Sample == unknown && r.Well.WellLocationX == 6);
            Func<StepType, double> a7 = t => unknownRows(t).Single().Value.Value;
            // 1.0 less the blank mean 0.1 gives 0.9.
            Assert.Equal(0.9, a7(StepType.ResultBlankSubtract), 6);
            var statistics = nodes[StepType.ResultStatistics].Item.ResultData.OfType<AverageRowSDCVResultRow>().Single(r => r.Sample == unknown);
            // Readings 1.0 and 1.2: mean 1.1, sample SD sqrt(0.02) = 0.141421, CV 0.141421 / 1.1 =
            // 12.856487 %.
            Assert.Equal(new[] { 1.1, 0.141421, 12.856487 }, new[] { statistics.AVG, statistics.SD, statistics.CV }.Select(v => Math.Round(v, 6)));
            // 1.0 times the factor 2 gives 2.0, and 1.0 times the dilution 2 also gives 2.0.
            Assert.Equal(2.0, a7(StepType.ResultCalculation), 6);
            Assert.Equal(2.0, a7(StepType.ResultDilutionFactor), 6);
            // B0 is the replicate of well 5, standard S4 reading 1.6, and the ratio 1.0 / 1.6
            // gives 0.625.
            Assert.Equal(0.625, a7(StepType.ResultReferenceWell), 6);
            // 1.0 over a path length of 0.5 gives 2.0.
            Assert.Equal(2.0, ((PLCResultRow)unknownRows(StepType.ResultPathLengthCorrection).Single()).CorrectedAbs, 6);
            var standardCurve = (IStandardCurveCalculation)nodes[StepType.ResultStandardCurve];
            // On the unblanked curve y = 2 - 2 / (1 + x / 2), 1.0 solves to x = 2 and 1.2 to x =
            // 3.
            Assert.Equal(new[] { 2.0, 3.0 }, standardCurve.TargetRows[this.group.Id].Where(r => r.Sample == unknown && r.RowType == CurveFitRowType.Target).Select(r => Math.Round(r.FittedConcentration, 3)));
            // The curve rises from 0 toward 2, so half effect, y = 1, falls at x = 2 in the single
            // ED 50 row.
            Assert.Equal(2.0, ((IDoseResponseCalculation)nodes[StepType.ResultDoseResponse]).TargetRows[this.group.Id].Single().Value.Value, 3);
            // 0.1 per iteration at 1000 time units apart is reported per second as 0.1.
            Assert.Equal(0.1, a7(StepType.ResultKinetics), 6);
            var peak = unknownRows(StepType.ResultSpectral).Single();
            Assert.Equal(new[] { 0.9, 450 }, new[] { peak.Value.Value, peak.ExcitationWavelength });
            // The two points give (1.0 + 3.0) / 2 = 2.0.
            Assert.Equal(2.0, a7(StepType.ResultMultipoint), 6);
            var checks = nodes[StepType.ResultQualityControl].Item.ResultData.Cast<QualityControlResultRow>().ToList();
            // The rule takes the unknown's set: well 6 reads 1.0, inside 0.5 to 1.1, and well 7
            // reads 1.2, outside; each tag names the sample and well.
            Assert.Equal(new[] { "U A7:ok", "U A8:out" }, checks.Select(c => c.Tag.Trim('[', ']') + ":" + c.Text));
            var classification = (IClassificationCalculation)nodes[StepType.ResultQualitative];
            // The Pos limit [S2] is S2's one reading, 1.0.
            Assert.Equal(1.0, classification.CutoffLimitValues.Single().Value, 6);
            var categories = nodes[StepType.ResultQualitative].Item.ResultData.Cast<ClassificationResultRow>().ToDictionary(r => r.Well.WellLocationX, r => r.Category);
            // Blank 0.1 and S1 0.667 fall below 1.0; S2 and the unknown's first well equal it and
            // the unknown's 1.2 exceeds it, all Pos, so a value at the cut-off takes the upper
            // category.
            Assert.Equal(new[] { "Neg", "Neg", "Pos", "Pos", "Pos" }, new[] { 0, 2, 3, 6, 7 }.Select(x => categories[x]));
            // The variable reads its own well's endpoint value, so 1.0 * 10 + log(100) is 12 with
            // a base-10 logarithm.
            Assert.Equal(12.0, a7(StepType.ResultUserDefinedEquation), 6);
            // Two merged steps over all eight endpoint wells give 16 rows.
            Assert.Equal(16, nodes[StepType.ResultMerge].Item.ResultData.Count);
            var graph = (GraphCalculationData)((IGraphCalculation)nodes[StepType.ResultGraph]).Data;
            Assert.Equal(GraphCalculationType.Line, graph.GraphType);
            // The graph's parent is the kinetic data and its one well is column 6, so its single
            // series holds the three iteration values.
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, graph.Series.Single().Points.Select(p => Math.Round(p.YValue, 6)));
        }

        [Fact]
        public void NormalizationDividesByTheMeanOfTheReferenceSampleTheViewChose()
        {
            this.AddSample("R", SampleType.Control, 0, 1.0, 3.0);
            var unknown = this.AddSample("U", SampleType.Unknown, 0, 4.0);
            // R reads 1.0 and 3.0 in wells 0 and 1, the unknown 4.0 in well 2.
            var endpoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(1.0, 3.0, 4.0));

            // NormalizationStepViewModel.SelectedSample stores the replicate of the sample's first well.
            var normalization = this.AddResultStep(new NormalizationStep { Type = StepType.ResultReferenceWell, B0 = this.plate.Wells[0].Replicate, IsRatio = true }, endpoint);
            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, true, false);

            var rows = tree.Roots.Single().Children.Single(n => n.Step == normalization).Calculation.Item.ResultData;
            // B0 names only well 0, yet the divisor is the mean of both R wells, (1.0 + 3.0) / 2 =
            // 2, so 4.0 / 2 gives 2.0.
            Assert.Equal(2.0, rows.Single(r => r.Sample == unknown).Value.Value, 6);
        }

        [Fact]
        public void AClassificationRowCarriesTheOrderNumberOfTheLimitItReaches()
        {
            // The limits as ClassificationStepViewModel makes them: the bottom one (order 0) has no formula in the view.
            this.AddSample("Low", SampleType.Unknown, 0, 0.5);
            this.AddSample("High", SampleType.Unknown, 0, 1.0);
            this.AddSample("U", SampleType.Unknown, 0, 0.3, 0.7, 1.2);
            // Low is well 0 at 0.5, High well 1 at 1.0, and U wells 2 to 4 at 0.3, 0.7 and 1.2.
            var endpoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(0.5, 1.0, 0.3, 0.7, 1.2));
            // The limits are listed top down but ranked by OrderNum: Negative below, Grey from
            // [Low] = 0.5, Positive from [High] = 1.0.
            var classification = this.AddResultStep(new ClassificationStep
            {
                Type = StepType.ResultQualitative,
                SampleGroups = new List<SampleGroup> { this.group },
                CutOffLimits = new List<CutoffLimit>
                {
                    new CutoffLimit { Id = Guid.NewGuid(), CategoryName = "Positive", Formula = "[High]", OrderNum = 2 },
                    new CutoffLimit { Id = Guid.NewGuid(), CategoryName = "Grey", Formula = "[Low]", OrderNum = 1 },
                    new CutoffLimit { Id = Guid.NewGuid(), CategoryName = "Negative", OrderNum = 0 }
                }
            }, endpoint);

            var rows = this.Calculate(classification).Cast<ClassificationResultRow>().Where(r => r.Sample.Name == "U").OrderBy(r => r.Well.WellLocationX).ToList();

            // ClassificationResultWellViewModel.SetClassification picks the limit whose OrderNum is the row's value.
            Assert.Equal(new[] { 0.0, 1.0, 2.0 }, rows.Select(r => r.Value.Value));
            Assert.Equal(new[] { "Negative", "Grey", "Positive" }, rows.Select(r => r.Category));

            // CutoffLimitViewModel shows an error on the limit whose position in CutOffLimits is the error's CollectionIndex.
            ((ClassificationStep)classification).CutOffLimits[1].Formula = string.Empty;
            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, true, false);
            var error = tree.Roots.Single().Children.Single(n => n.Step == classification).Calculation.Errors.Single();
            Assert.Equal("CutOffLimits", error.Property);
            Assert.Equal(1, error.CollectionIndex);
        }

        [Fact]
        public void ACVPercentRuleAddedFromItsTemplatePassesOrFails()
        {
            // S reads 1.0 and 1.02: mean 1.01, SD 0.014142, CV about 1.4 %, under 10.
            this.AddSample("S", SampleType.Unknown, 0, 1.0, 1.02);
            // T reads 1.0 and 2.0: mean 1.5, SD 0.707107, CV about 47.1 %, over 10.
            this.AddSample("T", SampleType.Unknown, 0, 1.0, 2.0);
            var endpoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(1.0, 1.02, 1.0, 2.0));
            var qualityControl = this.AddResultStep(new QualityControlStep
            {
                Type = StepType.ResultQualityControl,
                QCItems = { AddRule(QCSubject.CVPercent, "[S SET]", "10"), AddRule(QCSubject.CVPercent, "[T SET]", "10") }
            }, endpoint);

            // Sorting by RuleIndex gives the rows a fixed order for the comparison.
            var rows = this.Calculate(qualityControl).Cast<QualityControlResultRow>().OrderBy(r => r.RuleIndex).ToList();

            Assert.Equal(new[] { true, false }, rows.Select(r => r.Passed));
            Assert.Equal(new[] { "Passed", "Failed" }, rows.Select(r => r.Text));
        }

        [Fact]
        public void IncompleteSettingsGiveErrorsInsteadOfRows()
        {
            this.AddSample("U", SampleType.Unknown, 0, 1.0);
            var endpoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(1.0));
            // Each step misses a setting its kind needs; among them, no blank sample exists for
            // blanking, '2 * (' is unclosed and [Nobody] names no sample.
            var incomplete = new Step[]
            {
                new BlankSubtractionStep { Type = StepType.ResultBlankSubtract },
                new BasicCalculationStep { Type = StepType.ResultCalculation, CalculationType = CalculationType.Subtraction },
                new NormalizationStep { Type = StepType.ResultReferenceWell },
                new PathlengthCorrectionStep { Type = StepType.ResultPathLengthCorrection },
                new StandardCurveStep { Type = StepType.ResultStandardCurve, SampleGroups = { this.group } },
                new DoseResponseStep { Type = StepType.ResultDoseResponse, SampleGroups = { this.group } },
                new KineticReductionStep { Type = StepType.ResultKinetics },
                new SpectralReductionStep { Type = StepType.ResultSpectral },
                new MultipointReductionStep { Type = StepType.ResultMultipoint },
                new QualityControlStep { Type = StepType.ResultQualityControl },
                new ClassificationStep { Type = StepType.ResultQualitative, CutOffLimits = new List<CutoffLimit> { new CutoffLimit { CategoryName = "Neg" }, new CutoffLimit { CategoryName = "Pos", Formula = "[Nobody] * 2", OrderNum = 1 } } },
                new CustomFormulaStep { Type = StepType.ResultUserDefinedEquation, Formula = "2 * (" },
                new MergeDataStep { Type = StepType.ResultMerge },
                new GraphStep { Type = StepType.ResultGraph }
            };
            // The blanking step is added first with order 0 and gets a statistics child with order
            // 1; the rest follow under the endpoint.
            var child = this.AddResultStep(new AverageSDCVStep { Type = StepType.ResultStatistics }, this.AddResultStep(incomplete[0], endpoint));
            foreach (var step in incomplete.Skip(1))
            {
                this.AddResultStep(step, endpoint);
            }

            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, true, false);

            var nodes = tree.Roots.Single().Children;
            // The statistics child hangs under the blanking node, so the endpoint has exactly as
            // many children as there are incomplete steps.
            Assert.Equal(incomplete.Length, nodes.Count);
            // Each node holds an Error-severity error tied to its own step id, and the step type
            // labels a failing node.
            Assert.All(nodes, n => Assert.True(n.Calculation.Errors.Any(e => e.Severity == Severity.Error && e.StepId == n.Step.Id), n.Step.Type.ToString()));
            Assert.All(nodes, n => Assert.Empty(n.Calculation.Item.ResultData));
            // nodes[0] is the blanking node, and its statistics child reports errors too.
            Assert.NotEmpty(nodes[0].Children.Single(n => n.Step == child).Calculation.Errors);
        }

        [Fact]
        public void AFormulaVariableOnADeletedStepGivesAnErrorNamingThatStep()
        {
            this.AddSample("U", SampleType.Unknown, 0, 1.0);
            var endpoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(1.0));
            var blanking = this.AddResultStep(new BlankSubtractionStep { Type = StepType.ResultBlankSubtract }, endpoint);
            var formula = this.AddResultStep(new CustomFormulaStep { Type = StepType.ResultUserDefinedEquation, Formula = "[x] * 2", Variables = { new FormulaVariable { Name = "x", DataSourceStep = blanking } } }, endpoint);

            // The blanking step is deleted through a result manager while the formula's variable
            // still points at it.
            new ResultManager(this.session.Protocol, new ResultRules(this.session)).DeleteStep(blanking.Id);
            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, true, false);

            // CustomFormulaStepViewModel drops the variable whose data source the error names.
            var calculation = tree.Roots.Single().Children.Single(n => n.Step == formula).Calculation;
            // The one error names the deleted step's id.
            Assert.Equal(new[] { blanking.Id }, calculation.Errors.Select(e => e.StepCausingError));
            Assert.Empty(calculation.Item.ResultData);
        }

        [Fact]
        public void AStepRemovedWithoutRecalculationLeavesTheTreeAndTheSummary()
        {
            this.AddSample("U", SampleType.Unknown, 0, 1.0);
            var endpoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(1.0));
            var blanking = this.AddResultStep(new BlankSubtractionStep { Type = StepType.ResultBlankSubtract }, endpoint);
            // The engine calculates once before the step is removed.
            this.engine.Calculate(this.session, Guid.Empty, true, false);

            // As ResultTreeManager.OnRemoveRequested: removal that changes no other step bypasses the calculation.
            Assert.False(this.engine.StepRemoveNeedsRecalculation(this.session, blanking.Id));
            new ResultManager(this.session.Protocol, new ResultRules(this.session)).DeleteStep(blanking.Id);
            // This run passes false and true, the reverse of the other calls.
            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, false, true);

            // The endpoint has no result left under it, and the summary of the one replicate lists
            // only the endpoint's column.
            Assert.Empty(tree.Roots.Single().Children);
            Assert.Equal(new[] { endpoint.Name }, this.engine.GetSummary(this.session, tree).Replicates.Single().StepColumns.Select(c => c.Item2));
        }

        [Fact]
        public void DisabledReplicateIsMarkedAndLeftOutOfMeansAndFits()
        {
            this.AddSample("S1", SampleType.Standard, 1, 0.2);
            this.AddSample("S2", SampleType.Standard, 2, 0.4, 5.0);
            this.AddSample("U", SampleType.Unknown, 0, 0.3);
            // S1 reads 0.2 in well 0, S2 0.4 and 5.0 in wells 1 and 2, U 0.3 in well 3.
            var endpoint = this.AddMeasurement(new PhotometricFilterMeasurementStep { Type = StepType.AbsorbanceEndpointMeasurement }, Endpoint(0.2, 0.4, 5.0, 0.3));
            var statistics = this.AddResultStep(new AverageSDCVStep { Type = StepType.ResultStatistics }, endpoint);
            var curve = this.AddResultStep(new StandardCurveStep { Type = StepType.ResultStandardCurve, FitType = CurveFitTypes.Linear, ForceThroughOrigin = true, SampleGroups = { this.group } }, endpoint);
            // MeasurementValues[2] is the 5.0 reading in S2's second well.
            var outlier = this.session.MeasurementValues[2].ResultId;

            // SetResultDisable returns the ids whose state changed, here just the outlier, and
            // marks the session dirty.
            var changed = (List<Guid>)this.engine.SetResultDisable(this.session, new List<Guid> { outlier }, true);
            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, true, false);

            Assert.Equal(new[] { outlier }, changed);
            Assert.True(this.session.IsDirty);
            var root = tree.Roots.Single();
            Assert.True(root.Calculation.Item.ResultData.Single(r => r.ResultId == outlier).Disabled);
            var nodes = root.Children.ToDictionary(n => n.Step, n => n.Calculation);
            // S2's mean is 0.4 from its remaining well, not (0.4 + 5.0) / 2 = 2.7.
            Assert.Equal(0.4, nodes[statistics].Item.ResultData.OfType<AverageRowSDCVResultRow>().Single(r => r.Sample.Name == "S2").AVG, 6);
            var fit = (IStandardCurveCalculation)nodes[curve];
            // Through the origin, S1 0.2 at 1 and S2 0.4 at 2 give slope 0.2, so U's 0.3 fits to
            // 1.5.
            Assert.Equal(1.5, fit.TargetRows[this.group.Id].Single(r => r.RowType == CurveFitRowType.Target).FittedConcentration, 6);
            Assert.True(fit.StandardRows[this.group.Id].Single(r => r.ResultId == outlier).Disabled);
        }

        /// <summary>
        /// A rule as Add rule makes it (QualityControlStepViewModel.CreateItem: values empty), CV% less than a limit,
        /// whose links are filled as QCRuleControl shows them from the rule's template: 1 the X factor, 3 the limit.
        /// </summary>
        private static QCItem AddRule(QCSubject subject, string xFactor, string limit)
        {
            var item = new QCItem { Id = Guid.NewGuid(), QCSubject = subject, Comparison = QCComparison.LessThan, XFactor = string.Empty, LowerLimit = string.Empty, UpperLimit = string.Empty, TextPassed = "Passed", TextFailed = "Failed" };
            // The template is split on '|' into tokens; only a token equal to 1 or 3 fills a
            // field, and the others stay empty.
            var links = item.GetQCRuleTemplate().Split('|');
            item.XFactor = links.Contains("1") ? xFactor : item.XFactor;
            item.LowerLimit = links.Contains("3") ? limit : item.LowerLimit;
            return item;
        }

        private List<ResultRow> Calculate(Step step)
        {
            // Calculates the whole session and returns the rows of one step's node, which must sit
            // directly under the single root and carry no errors.
            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, true, false);
            var calculation = tree.Roots.Single().Children.Single(n => n.Step == step).Calculation;
            Assert.Empty(calculation.Errors);
            return calculation.Item.ResultData;
        }

        private static IEnumerable<MeasurementData> Endpoint(params double[] values)
        {
            // The reading at index n goes to column n on row 0 at 450.
            return values.Select((v, x) => Value(x, 0, 450, v));
        }

        private static MeasurementData Value(int x, int y, int wavelength, double value, int iteration = 0, double time = 0, int point = 0)
        {
            // Each reading gets a new ResultId; iteration, time and point default to 0 for plain
            // endpoint readings.
            return new MeasurementData { ResultId = Guid.NewGuid(), WellX = x, WellY = y, WellPointX = point, ExcitationWavelength = wavelength, MeasurementValue = value, Iteration = iteration, RelativeMeasurementTime = time };
        }

        private Sample AddSample(string name, SampleType type, decimal concentration, params double[] wellValues)
        {
            var sample = new Sample { Id = Guid.NewGuid(), Name = name, SampleType = type, Concentration = concentration, Groups = { this.group } };
            // Only the number of wellValues is used, one well per value with a new replicate of
            // the sample; the readings themselves come from the measurement data.
            foreach (var unused in wellValues)
            {
                // WellLocationX is the well count before the add, so wells are numbered 0, 1, 2
                // across all samples in call order.
                this.plate.Wells.Add(new Well { Id = Guid.NewGuid(), WellLocationX = this.plate.Wells.Count, Replicate = new Replicate { Id = Guid.NewGuid(), Sample = sample } });
            }

            return sample;
        }

        private Step AddMeasurement(ProtocolStep step, IEnumerable<MeasurementData> values)
        {
            step.Id = Guid.NewGuid();
            // The name joins the type with the count of protocol steps already added, so two
            // measurements of one type get different names.
            step.Name = step.Type + " " + this.session.Protocol.ProtocolSteps.Count;
            this.session.Protocol.ProtocolSteps.Add(step);
            foreach (var value in values)
            {
                // Each reading is tied to this step and the plate before it joins the session's
                // values.
                value.StepID = step.Id;
                value.PlateId = this.plate.Id;
                this.session.MeasurementValues.Add(value);
            }

            return step;
        }

        private Step AddResultStep(Step step, Step parent)
        {
            step.Id = Guid.NewGuid();
            step.Name = step.Type.ToString();
            step.Parent = parent;
            // OrderNumber is the count of result steps already added, so steps are numbered 0, 1,
            // 2 in the order they are added.
            step.OrderNumber = this.session.Protocol.ResultSteps.Count;
            // The cast requires every step passed here to be a ResultStep.
            this.session.Protocol.ResultSteps.Add((ResultStep)step);
            return step;
        }
    }
}
