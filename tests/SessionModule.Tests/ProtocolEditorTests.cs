/*
 * Drives ProtocolTreeManager as the ribbon does: Click finds a visible ribbon command by its style
 * name and executes it, which adds a step to the session's protocol and a node to the tree. Each
 * test then sets view model properties or commands on the new node and checks both the tree and
 * the underlying step objects. The constructor builds and updates the tree on a 96-well default
 * template, with the mocked executor allowing steps to be added.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
    using Microsoft.Practices.Prism.Events;
    using Moq;
    using Xunit;
    using Strings = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    /// <summary>
    /// The protocol editor as a user drives it: the ribbon after deleting the selected step, a kinetic loop set by total
    /// time, a new fluorescence spectrum's name, a second filter added in multiple mode, and a step added under an area.
    /// </summary>
    public class ProtocolEditorTests
    {
        /// <summary>
        /// The session's instrument is the multimode reader built in ProtocolRulesTests.
        /// </summary>
        private readonly Session session = new Session { Instrument = ProtocolRulesTests.AlphaReader() };
        private readonly Mock<ISessionExecutor> executor = new Mock<ISessionExecutor>();
        private readonly ProtocolTreeManager tree;

        /// <summary>Sets up a protocol tree on a multimode reader, on the session facade the factory hands out.</summary>
        public ProtocolEditorTests()
        {
            this.session.PlateLayout.DefaultPlateTemplate = new PlateTemplate { Name = "96", WellCountX = 12, WellCountY = 8 };
            // Without this setup the mock returns false for CanAddProtocolSteps.
            this.executor.Setup(e => e.CanAddProtocolSteps()).Returns(true);
            this.tree = new ProtocolTreeManager(this.session, ProtocolRulesTests.RealSessionFacade(), new EventAggregator(), this.executor.Object, Guid.NewGuid());
            this.tree.CreateTree();
            // The tree is created first and then updated from the session.
            this.tree.Update(this.session);
        }

        [Fact]
        public void AStepAddedAfterDeletingTheSelectedStepSitsInTheTree()
        {
            // After the loop is selected and removed, a new step must not go under the deleted
            // loop.
            this.Click("KineticLoop");
            var loop = this.tree.RootNode.Children.Single();
            loop.IsSelected = true;
            loop.RemoveCommand.Execute(null);

            this.Click("Shake");

            // The removed loop's id no longer takes children, and the shake step lands at the root
            // with no parent.
            Assert.False(this.tree.ProtocolManager.CanHaveAsChild(StepType.ShakingControlDevice, loop.Id));
            var shake = this.session.Protocol.ProtocolSteps.Single();
            Assert.Null(shake.Parent);
            Assert.Equal(shake.Id, this.tree.RootNode.Children.Single().Id);
        }

        [Fact]
        public void AKineticLoopSetByTotalTimeRunsTheIterationsTheTimeImplies()
        {
            this.Click("KineticLoop");
            var loop = (KineticLoopViewModel)this.tree.RootNode.Children.Single();
            // Turning count mode off lets the total time drive LoopCount.
            loop.IsLoopCountMode = false;
            loop.IterationInterval = TimeSpan.FromMinutes(1);
            loop.TotalDuration = TimeSpan.FromMinutes(10);

            // Ten minutes at a one-minute interval gives 10 / 1 + 1 = 11 iterations, counting the
            // one at time zero; the step model gets the same count.
            Assert.Equal(11, loop.LoopCount);
            Assert.Equal(11, ((KineticLoopStep)this.session.Protocol.ProtocolSteps.Single()).LoopCount);
        }

        [Fact]
        public void ANewFluorescenceSpectrumStepIsNamedAsASpectrum()
        {
            this.Click("FluorescenceSpectrum");

            // The first spectrum step is named from the fluorometric spectrum resource with the
            // suffix " 1".
            Assert.Equal(Strings.ProtocolStepNameFluorometricSpectrum + " 1", this.session.Protocol.ProtocolSteps.Single().Name);
        }

        [Fact]
        public void ASecondLuminescenceFilterCanBeAddedOnceItIsChosen()
        {
            foreach (var wavelength in new[] { 460, 535 })
            {
                // Two emission filters on the reader module, at positions 460 / 100 = 4 and 535 /
                // 100 = 5 by integer division.
                this.session.Instrument.Filters.Add(new InstrumentFilter { Position = wavelength / 100, Wavelength = wavelength, Module = InstrumentModuleType.Reader, Container = FilterContainerType.Emission });
            }

            this.Click("LuminescenceMeasurement");
            var step = (LuminometricMeasurementViewModel)this.tree.RootNode.Children.Single();
            var filters = (LuminometricMultiFilterSelectionViewModel<LuminometricMeasurementStep>)step.Filters;
            // Multiple mode is switched on before the first filter is added.
            filters.IsMultipleEntitiesMode = true;
            filters.FilterItemToBeAdded = filters.AvailableFilterItems[0];
            filters.AddEntityCommand.Execute(null);

            // Once the first filter is added, choosing the second available one lets the add
            // command run again.
            filters.FilterItemToBeAdded = filters.AvailableFilterItems[1];

            Assert.True(filters.AddEntityCommand.CanExecute(null));
        }

        [Fact]
        public void NormalModeSetsTheLuminescenceFiltersAsideUntilItIsSwitchedOff()
        {
            this.session.Instrument.Filters.Add(new InstrumentFilter { Position = 4, Wavelength = 460, Module = InstrumentModuleType.Reader, Container = FilterContainerType.Emission });
            this.Click("LuminescenceMeasurement");
            var step = (LuminometricMeasurementViewModel)this.tree.RootNode.Children.Single();
            var filters = (LuminometricMultiFilterSelectionViewModel<LuminometricMeasurementStep>)step.Filters;
            filters.FilterItemToBeAdded = filters.AvailableFilterItems[0];
            filters.AddEntityCommand.Execute(null);
            var model = (LuminometricMeasurementStep)this.session.Protocol.ProtocolSteps.Single();

            // Normal mode disables the filter list and clears the model's wavelengths; switching
            // it off restores the 460 nm filter.
            step.IsNormalMode = true;

            Assert.False(filters.IsEnabled);
            Assert.Empty(model.Wavelengths);
            step.IsNormalMode = false;
            Assert.True(filters.IsEnabled);
            Assert.Equal(460, model.Filters.Single().Wavelength);
        }

        [Fact]
        public void AMeasurementAddedWithAnAreaSelectedBecomesTheAreasChild()
        {
            // The area node is selected before the measurement is added, so the new step becomes
            // its child in both the model and the tree.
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
            // Looks through every group on the ribbon's single page for the first visible command
            // with the composed style; First throws if none matches.
            this.tree.RootNode.Ribbon.Pages.Single().Groups.SelectMany(g => g.Commands)
                .First(c => c.Style == "BarButtonItem" + button + "Style" && c.IsVisible).Execute(null);
        }
    }
}
