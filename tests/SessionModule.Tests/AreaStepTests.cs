namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Microsoft.Practices.Prism.Events;
    using Moq;
    using Xunit;

    /// <summary>
    /// An area step in the protocol editor: a step added from the ribbon while an area is selected goes under the area,
    /// as lib/Client's step manager places it when the protocol tree asks.
    /// </summary>
    public class AreaStepTests
    {
        private readonly Session session = new Session { Instrument = ProtocolRulesTests.AlphaReader() };
        private readonly Mock<ISessionExecutor> executor = new Mock<ISessionExecutor>();
        private readonly ProtocolTreeManager tree;

        /// <summary>Sets up a protocol tree on a multimode reader, on the session facade the factory hands out.</summary>
        public AreaStepTests()
        {
            this.session.PlateLayout.DefaultPlateTemplate = new PlateTemplate { Name = "96", WellCountX = 12, WellCountY = 8 };
            this.executor.Setup(e => e.CanAddProtocolSteps()).Returns(true);
            this.tree = new ProtocolTreeManager(this.session, ProtocolRulesTests.RealSessionFacade(), new EventAggregator(), this.executor.Object, Guid.NewGuid());
            this.tree.CreateTree();
            this.tree.Update(this.session);
        }

        [Fact]
        public void AMeasurementAddedWithAnAreaSelectedBecomesTheAreasChild()
        {
            this.Click("AreaSelection");
            var area = this.tree.RootNode.Children.Single();
            area.IsSelected = true;

            this.Click("AbsorbanceMeasurement");

            var measurement = this.session.Protocol.ProtocolSteps.OfType<MeasurementStep>().Single();
            Assert.Same(this.session.Protocol.ProtocolSteps.OfType<AreaDefinitionStep>().Single(), measurement.Parent);
            Assert.Equal(measurement.Id, area.Children.Single().Id);
        }

        private void Click(string button)
        {
            this.tree.RootNode.Ribbon.Pages.Single().Groups.SelectMany(g => g.Commands)
                .First(c => c.Style == "BarButtonItem" + button + "Style" && c.IsVisible).Execute(null);
        }
    }
}
