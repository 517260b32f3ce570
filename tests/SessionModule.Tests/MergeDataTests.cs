/*
 * Builds a session with one plate of three wells and two absorbance steps whose stored readings
 * are 1.0 and 2.0, adds a merge result step over both, then checks the merged rows the calculation
 * engine gives. AddMeasurement writes one reading per well already on the plate, so the wells must
 * be added before it is called. The result data provider loads asynchronously and its
 * ResultsLoaded event is turned into an awaited task. The loaded items are then handed to each
 * result tree node by hand, after which the engine calculates and the merge node under the first
 * measurement is read.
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
    using Brimerel.MIP.UI.SessionModule.Protocol;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Result;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
    using Microsoft.Practices.Prism.Events;
    using Moq;
    using Xunit;

    /// <summary>
    /// Merge data: the measurement steps a merge step takes, as the module's result tree loads a session, and the rows the
    /// calculation engine then gives.
    /// </summary>
    public class MergeDataTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so this session and plate start empty for each
        /// test.
        /// </summary>
        private readonly Session session = new Session { Id = Guid.NewGuid(), Instrument = ProtocolRulesTests.AlphaReader() };

        /// <summary>
        /// The template is 12 by 8, but only the wells the test adds exist on the plate.
        /// </summary>
        private readonly Plate plate = new Plate { Id = Guid.NewGuid(), Name = "Plate 1", PlateTemplate = new PlateTemplate { WellCountX = 12, WellCountY = 8 } };

        [Fact]
        public async Task AMergeOfTwoMeasurementStepsGivesBothValuesPerWellAfterTheResultTreeLoadsIt()
        {
            var sample = new Sample { Id = Guid.NewGuid(), Name = "U", SampleType = SampleType.Unknown };
            // Three wells at x = 0, 1 and 2 share one replicate sample; their Y location is left
            // at its default.
            for (var x = 0; x < 3; x++)
            {
                this.plate.Wells.Add(new Well { Id = Guid.NewGuid(), WellLocationX = x, Replicate = new Replicate { Id = Guid.NewGuid(), Sample = sample } });
            }

            this.session.PlateLayout.Plates.Add(this.plate);
            this.session.PlateLayout.DefaultPlateTemplate = this.plate.PlateTemplate;
            // The wells must be in place first: each call writes one reading per existing well, so
            // three readings per step here.
            var first = this.AddMeasurement(1.0);
            var second = this.AddMeasurement(2.0);

            // The merge step sits under the first measurement, so the result tree hands it its data before the second one's.
            var merge = new MergeDataStep { Id = Guid.NewGuid(), Name = "Merged", Type = StepType.ResultMerge, Parent = first, Steps = new[] { first, second }.ToList<Step>() };
            // The merge is a result step, not a protocol step, so it is not counted by
            // AddMeasurement's numbering.
            this.session.Protocol.ResultSteps.Add(merge);
            var facade = ProtocolRulesTests.RealSessionFacade();
            var executor = new Mock<ISessionExecutor>();
            var events = new EventAggregator();
            var protocolTree = new ProtocolTreeManager(this.session, facade, events, executor.Object, Guid.NewGuid());
            // The protocol tree is built before the result tree manager is constructed from it.
            protocolTree.CreateTree();
            var resultTree = new ResultTreeManager(this.session, facade, new SimulatedExecutionFacade(new SimulatedInstrumentFacade()), events, protocolTree, null, executor.Object, Guid.NewGuid(), null, null);
            // The completion source turns the event into an awaitable task; TrySetResult keeps a
            // second raise from throwing.
            var loaded = new TaskCompletionSource<IDictionary<Guid, ResultData>>();
            var provider = new ResultDataProvider(this.session, facade, new SimulatedExecutionFacade(new SimulatedInstrumentFacade()), null);
            // The handler is attached before loading starts so that a result raised at once is not
            // missed.
            provider.ResultsLoaded += (s, results) => loaded.TrySetResult(results);
            provider.LoadAllResults(true);
            var data = await loaded.Task;

            // As ResultTreeManager.OnResultDataLoaded hands each node its data in the tree's order (less the grid and plate work,
            // which needs WPF's dispatcher, absent under Mono): the merge step takes its sources when its own data arrive.
            foreach (var node in resultTree.CreateTree().Flatten().OfType<IResultEntityViewModel>())
            {
                // The dictionary indexer throws if a node has no entry, so the provider must
                // return data for every result entity in the tree.
                node.AddResultItem(data[node.Id].Item);
                var mergeNode = node as MergeDataStepViewModel;
                if (mergeNode != null)
                {
                    // The merge node's sources are refreshed only after its own item has been
                    // added.
                    mergeNode.DataSource.Update();
                }
            }

            var tree = (ResultTree)new ResultCalculationEngine(System.IO.Path.GetTempPath()).Calculate(this.session, Guid.Empty, true, false);
            // Single throws unless exactly one root is the first measurement and exactly one of
            // its children is the merge step.
            var rows = tree.Roots.Single(r => r.Step == first).Children.Single(n => n.Step == merge).Calculation.Item.ResultData;
            // Rows cover wells 0, 1 and 2, each location listed once after Distinct.
            Assert.Equal(new[] { 0, 1, 2 }, rows.Select(r => r.Well.WellLocationX).Distinct().OrderBy(x => x));
            // Each well has two rows, one per merged measurement; sorted, they read 1.0 then 2.0.
            Assert.All(rows.GroupBy(r => r.Well.WellLocationX), well => Assert.Equal(new[] { 1.0, 2.0 }, well.Select(r => r.Value.Value).OrderBy(v => v)));
        }

        /// <summary>
        /// Name and order come from the step count before adding, so the first call gives
        /// "Absorbance 0" with order 0 and the second "Absorbance 1" with order 1.
        /// </summary>
        private Step AddMeasurement(double value)
        {
            var step = new PhotometricFilterMeasurementStep { Id = Guid.NewGuid(), Type = StepType.AbsorbanceEndpointMeasurement };
            step.Name = "Absorbance " + this.session.Protocol.ProtocolSteps.Count;
            step.OrderNumber = this.session.Protocol.ProtocolSteps.Count;
            this.session.Protocol.ProtocolSteps.Add(step);
            foreach (var well in this.plate.Wells)
            {
                // Each reading is keyed by step, plate and well X at 450 nm, with a fresh result
                // id.
                this.session.MeasurementValues.Add(new MeasurementData { ResultId = Guid.NewGuid(), StepID = step.Id, PlateId = this.plate.Id, WellX = well.WellLocationX, ExcitationWavelength = 450, MeasurementValue = value });
            }

            return step;
        }
    }
}
