/*
 * Drives the protocol tree for a kinetic loop. The ribbon's visible kinetic loop command adds the
 * step. Setting a shake speed preset on its view model must then reach the KineticLoopStep in the
 * session and tell the executor that the session is dirty. The tree runs over a real session
 * facade, with only the executor mocked.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
    using Microsoft.Practices.Prism.Events;
    using Moq;
    using Xunit;

    /// <summary>
    /// The shake speed of a kinetic loop as its editor sets it on a luminometer, which offers speed presets.
    /// </summary>
    public class ShakeSpeedTests
    {
        private readonly Session session = new Session { Instrument = new Instrument { InstrumentType = new InstrumentType { ProductId = 392 } } };
        private readonly Mock<ISessionExecutor> executor = new Mock<ISessionExecutor>();
        private readonly ProtocolTreeManager tree;

        /// <summary>Sets up a loaded protocol tree on a luminometer, on the session facade the factory hands out.</summary>
        public ShakeSpeedTests()
        {
            this.session.PlateLayout.DefaultPlateTemplate = new PlateTemplate { Name = "96", WellCountX = 12, WellCountY = 8 };
            // A loose Moq mock returns false for any bool call that is not set up, so both calls
            // are set to return true here.
            this.executor.Setup(e => e.CanAddProtocolSteps()).Returns(true);
            this.executor.Setup(e => e.IsSessionActive()).Returns(true);
            this.tree = new ProtocolTreeManager(this.session, ProtocolRulesTests.RealSessionFacade(), new EventAggregator(), this.executor.Object, Guid.NewGuid());
            this.tree.CreateTree();
            this.tree.Update(this.session);
            this.tree.SessionLoaded = true;
        }

        [Fact]
        public void AKineticLoopsShakeSpeedPresetMarksTheSessionChanged()
        {
            this.tree.RootNode.Ribbon.Pages.Single().Groups.SelectMany(g => g.Commands)
                .First(c => c.Style == "BarButtonItemKineticLoopStyle" && c.IsVisible).Execute(null);
            var loop = (KineticLoopViewModel)this.tree.RootNode.Children.Single();
            // Forgets the calls made while the step was added, so the Verify below counts only the
            // calls caused by the preset change.
            this.executor.Invocations.Clear();

            loop.ShakeSpeed.ShakeSpeedPreset = ShakeSpeed.Fast;

            // The view model's preset lands directly on the step in the session's protocol.
            Assert.Equal(ShakeSpeed.Fast, ((KineticLoopStep)this.session.Protocol.ProtocolSteps.Single()).ShakeSpeed);
            this.executor.Verify(e => e.UpdateIsDirty(), Times.AtLeastOnce());
        }
    }
}
