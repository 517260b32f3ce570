namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Filters;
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
        /// <summary>The domain step that the step managers behind the facade make for each kind the ribbons offer.</summary>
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

        /// <summary>Result steps whose view models hold WPF types that Mono can't load: the result manager here does not offer them.</summary>
        private static readonly StepType[] CurveFits = { StepType.ResultStandardCurve, StepType.ResultDoseResponse };

        private readonly Session session = new Session { Instrument = new Instrument() };
        private readonly Mock<ISessionFacade> facade = new Mock<ISessionFacade> { DefaultValue = DefaultValue.Mock };
        private readonly Mock<IProtocolRules> rules = new Mock<IProtocolRules> { DefaultValue = DefaultValue.Mock };
        private readonly Mock<IStepManager> steps = new Mock<IStepManager>();
        private readonly Mock<ISessionExecutor> executor = new Mock<ISessionExecutor>();
        private readonly ProtocolTreeManager protocolTree;

        /// <summary>
        /// Sets up a session whose rules offer every kind and whose step managers add every step asked for:
        /// a kinetic loop takes any step but a loop, other steps take none, the protocol takes all.
        /// </summary>
        public RibbonHandlerTests()
        {
            var protocol = this.session.Protocol;
            this.session.PlateLayout.DefaultPlateTemplate = new PlateTemplate { Name = "96", WellCountX = 12, WellCountY = 8 };
            this.rules.Setup(r => r.GetAvailableStepTypes()).Returns(Steps.Keys);
            this.rules.Setup(r => r.CurrentSession).Returns(this.session);
            this.steps.Setup(m => m.CanHaveAsChild(It.IsAny<StepType>(), It.IsAny<Guid>())).Returns((StepType t, Guid p) =>
            {
                var parent = protocol.ProtocolSteps.FirstOrDefault(s => s.Id == p);
                return parent == null || (parent is KineticLoopStep && t != StepType.KineticLoop);
            });
            this.steps.Setup(m => m.AddStep(It.IsAny<StepType>(), It.IsAny<string>(), It.IsAny<Guid>(), Guid.Empty))
                .Returns((StepType t, string n, Guid p, Guid s) => Add(protocol.ProtocolSteps, t, n, p));
            var results = new Mock<IResultManager>();
            results.Setup(m => m.CanHaveAsChild(It.IsAny<StepType>(), It.IsAny<Guid>())).Returns(true);
            results.Setup(m => m.GetAllowedResultSteps(null)).Returns(Steps.Keys.Except(CurveFits));
            results.Setup(m => m.AddStep(It.IsAny<StepType>(), It.IsAny<string>(), It.IsAny<Guid>())).Returns((StepType t, string n, Guid p) => Add(protocol.ResultSteps, t, n, p));
            this.facade.Setup(f => f.GetProtocolRules(this.session)).Returns(this.rules.Object);
            this.facade.Setup(f => f.GetProtocolManager(protocol, this.rules.Object)).Returns(this.steps.Object);
            this.facade.Setup(f => f.GetResultManager(protocol, It.IsAny<IResultRules>())).Returns(results.Object);
            this.executor.Setup(e => e.CanAddProtocolSteps()).Returns(true);
            this.protocolTree = new ProtocolTreeManager(this.session, this.facade.Object, new EventAggregator(), this.executor.Object, Guid.NewGuid());
            this.protocolTree.CreateTree();
            this.protocolTree.Update(this.session);
        }

        [Fact]
        public void EveryProtocolRibbonButtonAddsAStepAndItsTreeNode()
        {
            Execute(this.protocolTree.RootNode.Ribbon.Pages.Single().Groups.SelectMany(g => g.Commands));

            Assert.Equal(Steps.Keys.Where(t => Steps[t]() is ProtocolStep).OrderBy(t => t), this.session.Protocol.ProtocolSteps.Select(s => s.Type).OrderBy(t => t));
            Assert.Equal(this.session.Protocol.ProtocolSteps.Select(s => s.Id), this.protocolTree.RootNode.Children.Select(n => n.Id));
        }

        [Fact]
        public void ANewStepGoesUnderTheNearestSelectedStepThatTakesItsKind()
        {
            var root = this.protocolTree.RootNode;
            this.Click("KineticLoop");
            root.Children[0].IsSelected = true;
            this.Click("Shake");
            root.Children[0].Children[0].IsSelected = true;
            this.Click("Pause");
            this.Click("KineticLoop");

            Assert.Equal(new[] { typeof(KineticLoopViewModel), typeof(KineticLoopViewModel) }, root.Children.Select(n => n.GetType()));
            Assert.Equal(new[] { typeof(ShakeViewModel), typeof(PauseViewModel) }, root.Children[0].Children.Select(n => n.GetType()));
            this.steps.Setup(m => m.CanHaveAsChild(It.IsAny<StepType>(), It.IsAny<Guid>())).Returns(false);
            Assert.Throws<InvalidOperationException>(() => this.Click("Pause"));
        }

        [Fact]
        public void TheRulesPickTheAbsorbanceKindAndHideWhatTheyLackAndABusySessionTakesNoSteps()
        {
            this.rules.Setup(r => r.GetAvailableStepTypes()).Returns(new[] { StepType.AbsorbanceSpectrumCuvetteMeasurement });
            this.protocolTree.Update(this.session);
            var groups = this.protocolTree.RootNode.Ribbon.Pages.Single().Groups;

            Assert.Equal(new[] { "Absorbance", "Control", "Actions" }, groups.Where(g => g.IsVisible).Select(g => g.GroupType.ToString()));
            var shown = groups.SelectMany(g => g.Commands).Where(c => c.IsVisible).Select(c => c.Style);
            Assert.Equal(new[] { "BarButtonItemAbsorbanceMeasurementStyle", "BarButtonItemAbsorbanceSpectrumStyle" }, shown);
            this.Click("AbsorbanceMeasurement");
            Assert.IsType<PhotometricSpectrumViewModel>(this.protocolTree.RootNode.Children.Single());
            this.executor.Setup(e => e.CanAddProtocolSteps()).Returns(false);
            Execute(groups.SelectMany(g => g.Commands));
            Assert.Single(this.session.Protocol.ProtocolSteps);
        }

        [Fact]
        public void EveryResultRibbonButtonTheManagerAllowsAddsAStepAndItsNodeButNotWhileTheSessionIsLocked()
        {
            var execution = new Mock<IExecutionFacade> { DefaultValue = DefaultValue.Mock };
            var resultTree = new ResultTreeManager(this.session, this.facade.Object, execution.Object, new EventAggregator(), this.protocolTree, null, this.executor.Object, Guid.NewGuid(), null, null);
            resultTree.CreateTree();
            resultTree.Update(this.session);
            var buttons = resultTree.RootNode.Ribbon.Pages.SelectMany(p => p.Groups).SelectMany(g => g.Commands).ToList();
            this.session.State = SessionState.Locked;
            Execute(buttons);
            Assert.Empty(this.session.Protocol.ResultSteps);

            this.session.State = SessionState.New;
            Execute(buttons);

            Assert.Equal(Steps.Keys.Where(t => Steps[t]() is ResultStep).Except(CurveFits).OrderBy(t => t), this.session.Protocol.ResultSteps.Select(s => s.Type).OrderBy(t => t));
            Assert.Equal(this.session.Protocol.ResultSteps.Select(s => s.Id), resultTree.RootNode.Children.Select(n => n.Id));
        }

        private static void Execute(IEnumerable<CommandModel> buttons)
        {
            foreach (var button in buttons)
            {
                button.Execute(null);
            }
        }

        /// <summary>Adds a step as the step managers behind the facade do: the domain step of its kind, last under its parent.</summary>
        private static Guid Add<T>(IList<T> steps, StepType type, string name, Guid parentId) where T : Step
        {
            var step = (T)Steps[type]();
            step.Id = Guid.NewGuid();
            step.Type = type;
            step.Name = name;
            step.Parent = steps.FirstOrDefault(s => s.Id == parentId);
            step.OrderNumber = steps.Count(s => s.Parent == step.Parent);
            steps.Add(step);
            return step.Id;
        }

        private void Click(string button)
        {
            this.protocolTree.RootNode.Ribbon.Pages.Single().Groups.SelectMany(g => g.Commands).Single(c => c.Style == "BarButtonItem" + button + "Style").Execute(null);
        }
    }
}
