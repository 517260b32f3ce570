/*
 * Each test gets a new instance, and with it a ProtocolTreeManager built on a fresh session, the
 * real session facade and a mocked executor. The tests press ribbon buttons by calling Execute on
 * their command models and then read both the session's protocol and the tree nodes. The Steps
 * table does two jobs: whether its factory yields a ProtocolStep or a ResultStep sorts the kinds,
 * and the type it makes is the type a pressed button's step must have. Result tests build a
 * ResultTreeManager on top of the same protocol tree and add a measurement through the protocol
 * ribbon first.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
    using Brimerel.MIP.UI.SessionModule.Protocol;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Result;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
    using Microsoft.Practices.Prism.Events;
    using Moq;
    using Xunit;
    using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;

    /// <summary>
    /// The ribbons' buttons and the tree managers that take their values: every button reaches a handler.
    /// </summary>
    public class RibbonHandlerTests
    {
        /// <summary>The domain step that the step managers make for each kind the ribbons offer.</summary>
        private static readonly Dictionary<StepType, Func<Step>> Steps = new Dictionary<StepType, Func<Step>>
        {
            { StepType.AbsorbanceEndpointMeasurement, () => new PhotometricFilterMeasurementStep() },
            { StepType.AbsorbanceSpectrum, () => new PhotometricSpectrumMeasurementStep() },
            { StepType.FluorescenceCalibrationMeasurement, () => new FluorometricFilterMeasurementStep() },
            { StepType.FluorescenceEndpointMeasurement, () => new FluorometricMultiWLMeasurementStep() },
            { StepType.FluorescenceSpectrum, () => new FluorometricSpectrumMeasurementStep() },
            { StepType.LuminescenceEndpointMeasurement, () => new LuminometricMeasurementStep() },
            { StepType.LuminescenceSpectrum, () => new LuminometricSpectrumMeasurementStep() },
            { StepType.AlphaEndpointMeasurement, () => new AlphaFilterMeasurementStep() },
            { StepType.TResolvedFluorescenceEndpointMeasurement, () => new TRFMultiWLMeasurementStep() },
            { StepType.TResolvedFluorescenceEndpointMeasurementWithReference, () => new TRFFilterMeasurementStep() },
            { StepType.TResolvedFluorescenceSpectrum, () => new TRFSpectrumMeasurementStep() },
            { StepType.KineticLoop, () => new KineticLoopStep() },
            { StepType.WellLoop, () => new WellLoopStep() },
            { StepType.AreaSelection, () => new AreaDefinitionStep() },
            { StepType.ShakingControlDevice, () => new ShakeStep() },
            { StepType.PauseControlDevice, () => new PauseStep() },
            { StepType.DispensePump, () => new DispenseStep() },
            { StepType.LoadPlateOut, () => new PlateOutStep() },
            { StepType.LoadPlateIn, () => new PlateInStep() },
            { StepType.ResultBlankSubtract, () => new BlankSubtractionStep() },
            { StepType.ResultStatistics, () => new AverageSDCVStep() },
            { StepType.ResultCalculation, () => new BasicCalculationStep() },
            { StepType.ResultDilutionFactor, () => new DilutionCorrectionStep() },
            { StepType.ResultReferenceWell, () => new NormalizationStep() },
            { StepType.ResultPathLengthCorrection, () => new PathlengthCorrectionStep() },
            { StepType.ResultStandardCurve, () => new StandardCurveStep() },
            { StepType.ResultDoseResponse, () => new DoseResponseStep() },
            { StepType.ResultKinetics, () => new KineticReductionStep() },
            { StepType.ResultSpectral, () => new SpectralReductionStep() },
            { StepType.ResultMultipoint, () => new MultipointReductionStep() },
            { StepType.ResultQualityControl, () => new QualityControlStep() },
            { StepType.ResultQualitative, () => new ClassificationStep() },
            { StepType.ResultUserDefinedEquation, () => new CustomFormulaStep() },
            { StepType.ResultMerge, () => new MergeDataStep() },
            { StepType.ResultGraph, () => new GraphStep() },
        };

        /// <summary>Result steps whose view models hold WPF types that Mono can't load: their buttons are not pressed here.</summary>
        private static readonly StepType[] CurveFits = { StepType.ResultStandardCurve, StepType.ResultDoseResponse };

        /// <summary>Result steps that need kinetic, spectral or multipoint data: the result manager does not offer them under an absorbance endpoint.</summary>
        private static readonly StepType[] ReductionsOfOtherData = { StepType.ResultKinetics, StepType.ResultSpectral, StepType.ResultMultipoint };

        private readonly Session session = new Session { Instrument = ProtocolRulesTests.AlphaReader() };
        private readonly ISessionFacade facade = ProtocolRulesTests.RealSessionFacade();
        /// <summary>
        /// CanAddProtocolSteps decides whether pressing a button adds a step; the constructor sets
        /// it true, and one test later sets it false.
        /// </summary>
        private readonly Mock<ISessionExecutor> executor = new Mock<ISessionExecutor>();
        private readonly ProtocolTreeManager protocolTree;

        /// <summary>
        /// Sets up a session on a multimode reader with a dispenser, on the session facade the factory hands out.
        /// </summary>
        public RibbonHandlerTests()
        {
            // A 12 × 8 default template, so the layout has a 96-well plate.
            this.session.PlateLayout.DefaultPlateTemplate = new PlateTemplate { Name = "96", WellCountX = 12, WellCountY = 8 };
            this.executor.Setup(e => e.CanAddProtocolSteps()).Returns(true);
            this.protocolTree = new ProtocolTreeManager(this.session, this.facade, new EventAggregator(), this.executor.Object, Guid.NewGuid());
            // CreateTree must run before Update, which applies the session's rules to the ribbon
            // that CreateTree built.
            this.protocolTree.CreateTree();
            this.protocolTree.Update(this.session);
        }

        [Fact]
        public void EveryProtocolRibbonButtonAddsAStepAndItsTreeNode()
        {
            // Presses every protocol button once, hidden ones included, with nothing selected.
            Execute(this.protocolTree.RootNode.Ribbon.Pages.Single().Groups.SelectMany(g => g.Commands));

            // Comparing sorted lists means each protocol kind must appear exactly once; a missing
            // or doubled step fails.
            Assert.Equal(Steps.Keys.Where(t => Steps[t]() is ProtocolStep).OrderBy(t => t), this.session.Protocol.ProtocolSteps.Select(s => s.Type).OrderBy(t => t));
            Assert.All(this.session.Protocol.ProtocolSteps, s => Assert.IsType(Steps[s.Type]().GetType(), s));
            // With nothing selected, each new step becomes a top-level node, in the order the
            // steps were added.
            Assert.Equal(this.session.Protocol.ProtocolSteps.Select(s => s.Id), this.protocolTree.RootNode.Children.Select(n => n.Id));
        }

        [Fact]
        public void ANewStepGoesUnderTheNearestSelectedStepThatTakesItsKind()
        {
            var root = this.protocolTree.RootNode;
            // Adds a loop at the root; selecting it makes the next step go inside it.
            this.Click("KineticLoop");
            root.Children[0].IsSelected = true;
            this.Click("Shake");
            root.Children[0].Children[0].IsSelected = true;
            // The shake node is selected but holds no children, so the pause goes to the loop
            // above it, after the shake.
            this.Click("Pause");
            // The shake is still selected, but its loop takes no loop, so this loop goes to the
            // root.
            this.Click("KineticLoop");
            this.Click("RunPlateOut");

            Assert.Equal(new[] { typeof(KineticLoopViewModel), typeof(KineticLoopViewModel), typeof(PlateOutViewModel) }, root.Children.Select(n => n.GetType()));
            Assert.Equal(new[] { typeof(ShakeViewModel), typeof(PauseViewModel) }, root.Children[0].Children.Select(n => n.GetType()));
            // The order numbers count from 0 within the loop, not across the protocol.
            Assert.Equal(new[] { 0, 1 }, root.Children[0].Children.Select(n => this.session.Protocol.GetProtocolStep(n.Id).OrderNumber));
        }

        [Fact]
        public void TheRulesOfAnAbsorbanceReaderHideWhatItLacksAndABusySessionTakesNoSteps()
        {
            // Swapping the instrument and updating reapplies the rules to the same ribbon.
            this.session.Instrument = new Instrument { InstrumentType = new InstrumentType { ProductId = 357 } };
            this.protocolTree.Update(this.session);
            var groups = this.protocolTree.RootNode.Ribbon.Pages.Single().Groups;

            // Only these three groups stay visible, in this order.
            Assert.Equal(new[] { "Absorbance", "Control", "Actions" }, groups.Where(g => g.IsVisible).Select(g => g.GroupType.ToString()));
            var shown = groups.SelectMany(g => g.Commands).Where(c => c.IsVisible).Select(c => c.Style).ToList();
            Assert.Contains("BarButtonItemAbsorbanceSpectrumStyle", shown);
            Assert.DoesNotContain("BarButtonItemDispenseStyle", shown);
            this.Click("AbsorbanceMeasurement");
            Assert.IsType<PhotometricMeasurementViewModel>(this.protocolTree.RootNode.Children.Single());
            // Now every button, this one included, must add nothing, so the single earlier step
            // remains.
            this.executor.Setup(e => e.CanAddProtocolSteps()).Returns(false);
            Execute(groups.SelectMany(g => g.Commands));
            Assert.Single(this.session.Protocol.ProtocolSteps);
        }

        [Fact]
        public void EveryResultRibbonButtonTheManagerAllowsAddsAStepAndItsNodeButNotWhileTheSessionIsLocked()
        {
            var execution = new SimulatedExecutionFacade(new SimulatedInstrumentFacade());
            // The result tree reads steps through the protocol tree and shares the same mocked
            // executor.
            var resultTree = new ResultTreeManager(this.session, this.facade, execution, new EventAggregator(), this.protocolTree, null, this.executor.Object, Guid.NewGuid(), null, null);
            resultTree.CreateTree();
            resultTree.Update(this.session);
            this.Click("AbsorbanceMeasurement");
            // Selecting the measurement node makes the result buttons add their steps under it.
            resultTree.RootNode.Children.Single().IsSelected = true;
            var curveFitStyles = new[] { "BarButtonItemStandardCurveStyle", "BarButtonItemEffectiveDoseStyle" };
            // The curve-fit buttons are left out, as CurveFits explains; the reduction buttons are
            // pressed but must add nothing.
            var buttons = resultTree.RootNode.Ribbon.Pages.SelectMany(p => p.Groups).SelectMany(g => g.Commands).Where(c => !curveFitStyles.Contains(c.Style)).ToList();
            this.session.State = SessionState.Locked;
            Execute(buttons);
            // A locked session takes no result step from any button.
            Assert.Empty(this.session.Protocol.ResultSteps);

            this.session.State = SessionState.New;
            Execute(buttons);

            // Every result kind except curve fits and reductions of other data must now appear
            // exactly once.
            Assert.Equal(Steps.Keys.Where(t => Steps[t]() is ResultStep).Except(CurveFits).Except(ReductionsOfOtherData).OrderBy(t => t), this.session.Protocol.ResultSteps.Select(s => s.Type).OrderBy(t => t));
            Assert.All(this.session.Protocol.ResultSteps, s => Assert.IsType(Steps[s.Type]().GetType(), s));
            // The measurement node's children must follow the steps' OrderNumber.
            Assert.Equal(this.session.Protocol.ResultSteps.OrderBy(s => s.OrderNumber).Select(s => s.Id), resultTree.RootNode.Children.Single().Children.Select(n => n.Id));
        }

        /// <summary>
        /// Passes null as the command parameter and presses every button given, visible or not.
        /// </summary>
        private static void Execute(IEnumerable<CommandModel> buttons)
        {
            foreach (var button in buttons)
            {
                button.Execute(null);
            }
        }

        private void Click(string button)
        {
            // Searches only the protocol ribbon's single page; Single throws unless exactly one
            // button has the style "BarButtonItem" + name + "Style".
            this.protocolTree.RootNode.Ribbon.Pages.Single().Groups.SelectMany(g => g.Commands).Single(c => c.Style == "BarButtonItem" + button + "Style").Execute(null);
        }
    }
}
