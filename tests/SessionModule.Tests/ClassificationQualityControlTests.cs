namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.Client;
    using Xunit;

    /// <summary>
    /// Classification and quality control through the result calculation engine, as the module's result tree
    /// recalculates a session: the rows the classification plate reads and the verdicts of a rule added from its template.
    /// </summary>
    public class ClassificationQualityControlTests
    {
        private readonly SampleGroup group = new SampleGroup { Id = Guid.NewGuid(), Name = "G" };

        private readonly Session session = new Session { Id = Guid.NewGuid(), ExecutionEnd = DateTime.UtcNow };

        private readonly Plate plate = new Plate { Id = Guid.NewGuid(), Name = "Plate 1", PlateTemplate = new PlateTemplate { WellCountX = 12, WellCountY = 8 } };

        private readonly ResultCalculationEngine engine = new ResultCalculationEngine(System.IO.Path.GetTempPath());

        public ClassificationQualityControlTests()
        {
            this.session.PlateLayout.Plates.Add(this.plate);
            this.session.PlateLayout.SampleGroups.Add(this.group);
        }

        [Fact]
        public void AClassificationRowCarriesTheOrderNumberOfTheLimitItReaches()
        {
            // The limits as ClassificationStepViewModel makes them: the bottom one (order 0) has no formula in the view.
            var endpoint = this.AddEndpoint(new Dictionary<string, double[]> { { "Low", new[] { 0.5 } }, { "High", new[] { 1.0 } }, { "U", new[] { 0.3, 0.7, 1.2 } } });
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
        }

        [Fact]
        public void ACVPercentRuleAddedFromItsTemplatePassesOrFails()
        {
            var endpoint = this.AddEndpoint(new Dictionary<string, double[]> { { "S", new[] { 1.0, 1.02 } }, { "T", new[] { 1.0, 2.0 } } });
            var qualityControl = this.AddResultStep(new QualityControlStep
            {
                Type = StepType.ResultQualityControl,
                QCItems = { AddRule(QCSubject.CVPercent, "[S SET]", "10"), AddRule(QCSubject.CVPercent, "[T SET]", "10") }
            }, endpoint);

            var rows = this.Calculate(qualityControl).Cast<QualityControlResultRow>().OrderBy(r => r.RuleIndex).ToList();

            Assert.Equal(new[] { true, false }, rows.Select(r => r.Passed));
            Assert.Equal(new[] { "Passed", "Failed" }, rows.Select(r => r.Text));
        }

        /// <summary>
        /// A rule as Add rule makes it (QualityControlStepViewModel.CreateItem: values empty), CV% less than a limit,
        /// whose links are filled as QCRuleControl shows them from the rule's template: 1 the X factor, 3 the limit.
        /// </summary>
        private static QCItem AddRule(QCSubject subject, string xFactor, string limit)
        {
            var item = new QCItem { Id = Guid.NewGuid(), QCSubject = subject, Comparison = QCComparison.LessThan, XFactor = string.Empty, LowerLimit = string.Empty, UpperLimit = string.Empty, TextPassed = "Passed", TextFailed = "Failed" };
            var links = item.GetQCRuleTemplate().Split('|');
            item.XFactor = links.Contains("1") ? xFactor : item.XFactor;
            item.LowerLimit = links.Contains("3") ? limit : item.LowerLimit;
            return item;
        }

        private List<ResultRow> Calculate(Step step)
        {
            var tree = (ResultTree)this.engine.Calculate(this.session, Guid.Empty, true, false);
            var calculation = tree.Roots.Single().Children.Single(n => n.Step == step).Calculation;
            Assert.Empty(calculation.Errors);
            return calculation.Item.ResultData;
        }

        private Step AddEndpoint(IDictionary<string, double[]> samples)
        {
            var step = new PhotometricFilterMeasurementStep { Id = Guid.NewGuid(), Type = StepType.AbsorbanceEndpointMeasurement, Name = "Endpoint" };
            this.session.Protocol.ProtocolSteps.Add(step);
            foreach (var sample in samples)
            {
                var added = new Sample { Id = Guid.NewGuid(), Name = sample.Key, SampleType = SampleType.Unknown, Groups = { this.group } };
                foreach (var value in sample.Value)
                {
                    var x = this.plate.Wells.Count;
                    this.plate.Wells.Add(new Well { Id = Guid.NewGuid(), WellLocationX = x, Replicate = new Replicate { Id = Guid.NewGuid(), Sample = added } });
                    this.session.MeasurementValues.Add(new MeasurementData { ResultId = Guid.NewGuid(), StepID = step.Id, PlateId = this.plate.Id, WellX = x, ExcitationWavelength = 450, MeasurementValue = value });
                }
            }

            return step;
        }

        private Step AddResultStep(ResultStep step, Step parent)
        {
            step.Id = Guid.NewGuid();
            step.Name = step.Type.ToString();
            step.Parent = parent;
            step.OrderNumber = this.session.Protocol.ResultSteps.Count;
            this.session.Protocol.ResultSteps.Add(step);
            return step;
        }
    }
}
