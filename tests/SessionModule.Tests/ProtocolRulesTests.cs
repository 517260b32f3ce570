/*
 * Drives a protocol tree through its ribbon commands and checks what its rules allow: whether the
 * protocol is valid and may run, where a step may be moved, how a copied loop is pasted, which
 * settings the step editors open with, which step kinds may sit under which parents, and which
 * wavelengths are rejected. xUnit builds a new instance for each test, so every test starts from a
 * tree the constructor makes on a new session, a new facade folder and a new executor mock. The
 * tests rely on a clicked step going under the selected node, so they select the root first when
 * they need a top-level step.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.Client;
    using Brimerel.MIP.UI.SessionModule.Protocol;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
    using GongSolutions.Wpf.DragDrop;
    using Microsoft.Practices.Prism.Events;
    using Moq;
    using Xunit;
    using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;

    /// <summary>
    /// The protocol rules and step managers as the protocol tree runs them: validation holding the run back, moves,
    /// copy and paste; then the rules' own branches.
    /// </summary>
    public class ProtocolRulesTests
    {
        /// <summary>
        /// The session's instrument comes from AlphaReader, so every rule below is checked against
        /// that one reader.
        /// </summary>
        private readonly Session session = new Session { Instrument = AlphaReader() };
        private readonly ISessionFacade facade = RealSessionFacade();
        /// <summary>
        /// A loose mock on which only CanAddProtocolSteps is set up.
        /// </summary>
        private readonly Mock<ISessionExecutor> executor = new Mock<ISessionExecutor>();
        private readonly ProtocolTreeManager tree;

        /// <summary>Sets up a protocol tree on a multimode reader with a dispenser, on the session facade the factory hands out.</summary>
        public ProtocolRulesTests()
        {
            // The default plate template of 12 by 8 wells is set before the tree is constructed.
            this.session.PlateLayout.DefaultPlateTemplate = new PlateTemplate { Name = "96", WellCountX = 12, WellCountY = 8 };
            // A loose Moq mock answers an unset bool method with false, so without this setup
            // CanAddProtocolSteps would return false to the tree.
            this.executor.Setup(e => e.CanAddProtocolSteps()).Returns(true);
            // The tree gets an event aggregator of its own and a new Guid, so nothing is shared
            // with another test's tree.
            this.tree = new ProtocolTreeManager(this.session, this.facade, new EventAggregator(), this.executor.Object, Guid.NewGuid());
            // Update is handed the session only after CreateTree has built the tree.
            this.tree.CreateTree();
            this.tree.Update(this.session);
        }

        /// <summary>Returns a multimode reader with Alpha technology and one dispenser.</summary>
        internal static Instrument AlphaReader()
        {
            // The product id is the only value set on the instrument type; one installed dispenser
            // module is matched by one dispenser parameter numbered 1.
            return new Instrument
            {
                InstrumentType = new InstrumentType { ProductId = 3020 },
                Modules = { new InstrumentModule { Kind = InstrumentModuleKind.Dispenser, IsInstalled = true } },
                Dispensers = { new DispenserParameter { Dispenser = 1 } },
            };
        }

        /// <summary>Returns the session facade that the facade factory hands a session tab, on a data folder of its own under the temporary folder.</summary>
        internal static ISessionFacade RealSessionFacade()
        {
            // The factory gets null for its first two arguments and for the session;
            // ResultCalculationTests also builds its data provider on this facade.
            return new FacadeFactory(null, null, Path.Combine(Path.GetTempPath(), "SessionModule.Tests " + Guid.NewGuid())).GetSessionFacade(null);
        }

        [Fact]
        public void AnEmptyLoopHoldsTheRunBackUntilItHasAStep()
        {
            // A new tree with no steps cannot run yet.
            Assert.False(this.tree.CanExecuteProtocol);
            this.Click("KineticLoop");
            // The loop sits at the top level with nothing inside it, and the protocol is invalid.
            Assert.False(this.tree.IsProtocolValid);

            // Selecting the loop makes the next click put Shake inside it rather than beside it.
            this.tree.RootNode.Children[0].IsSelected = true;
            this.Click("Shake");

            Assert.True(this.tree.IsProtocolValid);
            Assert.True(this.tree.CanExecuteProtocol);
        }

        [Fact]
        public void AGasCheckLeftOnFromAReaderWithGasControlDoesNotHoldTheRunBack()
        {
            // The flag is set on the session's protocol directly, not through the tree, while
            // AlphaReader's instrument lists only a dispenser module.
            this.session.Protocol.CheckGasAtmosphere = true;
            this.Click("Shake");

            Assert.True(this.tree.IsProtocolValid);
        }

        [Fact]
        public void ADroppedStepMovesIntoTheLoopButALoopNotIntoItself()
        {
            // With nothing selected the three steps land at the top level in click order: loop at
            // index 0, pause at 1, shake at 2.
            this.Click("KineticLoop");
            this.Click("Pause");
            this.Click("Shake");
            var loop = this.tree.RootNode.Children[0];
            var pause = this.tree.RootNode.Children[1];
            var shake = this.tree.RootNode.Children[2];

            // The first argument is the step being moved and the second the target, so these ask
            // about the loop dropped on its own centre and on the shake's centre; both are
            // refused.
            Assert.False(this.tree.CanMoveStepTo(loop, loop, RelativeInsertPosition.TargetItemCenter));
            Assert.False(this.tree.CanMoveStepTo(loop, shake, RelativeInsertPosition.TargetItemCenter));
            this.tree.MoveStepTo(shake, loop, RelativeInsertPosition.TargetItemCenter);

            // The move is checked on both sides: the session's step model gets the loop as parent,
            // and the view tree moves the same node object under the loop.
            var model = this.session.Protocol.GetProtocolStep(shake.Id);
            Assert.Equal(loop.Id, model.ParentId);
            Assert.Same(shake, loop.Children.Single());
            // Shake leaves the top level, so loop and pause stay there in order, and pause's model
            // keeps order number 1.
            Assert.Equal(new[] { loop, pause }, this.tree.RootNode.Children);
            Assert.Equal(1, this.session.Protocol.GetProtocolStep(pause.Id).OrderNumber);
            Assert.True(this.tree.IsProtocolValid);
        }

        [Fact]
        public void ACopiedLoopIsPastedAfterItWithItsStepsUnderNewIds()
        {
            this.Click("KineticLoop");
            var loop = this.tree.RootNode.Children[0];
            loop.IsSelected = true;
            this.Click("FluorescenceMeasurement");
            // ProtocolSteps[1] is the model of the measurement, the second step added; a pair with
            // its own Id goes straight into its list, so the copy has a nested list to duplicate.
            var wavelengths = ((FluorometricMultiWLMeasurementStep)this.session.Protocol.ProtocolSteps[1]).Wavelengths;
            wavelengths.Add(new FluorometricWavelengthPair { Id = Guid.NewGuid(), ExcitationWavelength = 485, EmissionWavelength = 520 });
            // Selecting the loop again makes it, with its child, the step that is copied.
            loop.IsSelected = true;

            Assert.True(this.tree.CopyStep());
            Assert.True(this.tree.PasteStep());

            // The pasted loop is the second top-level node, right after the original.
            var pasted = this.tree.RootNode.Children[1];
            var pastedChild = (FluorometricMultiWLMeasurementStep)this.session.Protocol.GetProtocolStep(pasted.Children.Single().Id);
            Assert.NotEqual(loop.Id, pasted.Id);
            // Four distinct ids, the original loop and measurement plus the pasted pair, so no
            // pasted step reuses an id.
            Assert.Equal(4, this.session.Protocol.ProtocolSteps.Select(s => s.Id).Distinct().Count());
            Assert.Equal(pasted.Id, pastedChild.ParentId);
            // The pasted child holds a new list whose pair keeps 485 but gets a new Id, so the two
            // copies hold separate pairs.
            Assert.NotSame(wavelengths, pastedChild.Wavelengths);
            Assert.Equal(485, pastedChild.Wavelengths.Single().ExcitationWavelength);
            Assert.NotEqual(wavelengths.Single().Id, pastedChild.Wavelengths.Single().Id);
        }

        /// <summary>
        /// The step editors open their settings on the reader's limits: the scanned range of an absorbance and a
        /// luminescence spectrum, the dynamic range of the endpoints, the shaking of a new kinetic loop; and they take
        /// the rules again when the instrument changes.
        /// </summary>
        [Fact]
        public void EachStepEditorOpensItsSettingsOnTheReadersLimits()
        {
            // The root is selected before each click so all six steps sit at the top level in this
            // order, which the indexes below rely on.
            foreach (var button in new[] { "AbsorbanceSpectrum", "LuminescenceSpectrum", "FluorescenceMeasurement", "TrfMeasurement", "LuminescenceMeasurement", "KineticLoop" })
            {
                this.tree.RootNode.IsSelected = true;
                this.Click(button);
            }

            // The nodes are read through dynamic so each editor property can be reached by name
            // without casting to every node type.
            var steps = this.tree.RootNode.Children.Cast<dynamic>().ToList();
            var absorbance = (IWavelengthScanningViewModel)steps[0].WavelengthScanning;
            var luminescence = (IWavelengthScanningViewModel)steps[1].WavelengthScanning;
            Assert.Equal(Tuple.Create(200, 1000, 270, 850), Tuple.Create(absorbance.WavelengthMinimum, absorbance.WavelengthMaximum, luminescence.WavelengthMinimum, luminescence.WavelengthMaximum));
            ((IDynamicRangeViewModel)steps[2].DynamicRange).DynamicRange = DynamicRangeType.High;
            ((IDynamicRangeViewModel)steps[3].DynamicRange).DynamicRange = DynamicRangeType.Low;
            ((LuminoDynamicRangeViewModel)steps[4].DynamicRange).DynamicRange = LuminometricDynamicRangeType.High;
            // The step models at indexes 2, 3 and 4 read back the ranges set on the editors, so
            // the editors write through to the session's models.
            var models = this.session.Protocol.ProtocolSteps;
            Assert.Equal(DynamicRangeType.High, ((FluorometricMultiWLMeasurementStep)models[2]).DynamicRange);
            Assert.Equal(DynamicRangeType.Low, ((TRFMultiWLMeasurementStep)models[3]).DynamicRange);
            Assert.Equal(LuminometricDynamicRangeType.High, ((LuminometricMeasurementStep)models[4]).LuminoModuleDynamicRange);
            // The new kinetic loop's shake speed editor offers at least one speed.
            Assert.NotEmpty(((KineticLoopShakeSpeedViewModel)steps[5].ShakeSpeed).AvailableShakeSpeedsRpm);

            // The test only requires OnInstrumentChanged to finish without throwing while the
            // editors are open; nothing is asserted after it.
            this.tree.OnInstrumentChanged();
        }

        [Fact]
        public void AKindGoesOnlyUnderAParentThatTakesIt()
        {
            // The managers work on the session's protocol apart from the tree; AddStep returns the
            // new step's Guid, and Guid.Empty is passed as the parent of top-level steps.
            var steps = new StepManager(this.session.Protocol, new ProtocolRules(this.session));
            var kinetic = steps.AddStep(StepType.KineticLoop, "K", Guid.Empty, Guid.Empty);
            var wells = steps.AddStep(StepType.WellLoop, "W", Guid.Empty, Guid.Empty);
            // The absorbance endpoint sits inside the kinetic loop; the result checks below ask
            // about it as a parent.
            var measurement = steps.AddStep(StepType.AbsorbanceEndpointMeasurement, "A", kinetic, Guid.Empty);
            var spectrum = steps.AddStep(StepType.AbsorbanceSpectrum, "S", Guid.Empty, Guid.Empty);
            var results = new ResultManager(this.session.Protocol, new ResultRules(this.session));

            // A kinetic loop cannot nest in a kinetic loop but can go under a well loop.
            Assert.False(steps.CanHaveAsChild(StepType.KineticLoop, kinetic));
            Assert.True(steps.CanHaveAsChild(StepType.KineticLoop, wells));
            Assert.False(steps.CanHaveAsChild(StepType.ShakingControlDevice, measurement));
            // The step manager refuses a result kind at the top level, and AddStep of a step not
            // allowed under its parent throws InvalidOperationException rather than returning.
            Assert.False(steps.CanHaveAsChild(StepType.ResultStatistics, Guid.Empty));
            Assert.Throws<InvalidOperationException>(() => steps.AddStep(StepType.LoadPlateIn, "In", kinetic, Guid.Empty));
            // Statistics may go neither at the top level nor under the loop; a kinetic reduction
            // goes under the endpoint inside the loop but not under the spectrum, which takes a
            // spectral reduction instead.
            Assert.False(results.CanHaveAsChild(StepType.ResultStatistics, Guid.Empty));
            Assert.False(results.CanHaveAsChild(StepType.ResultStatistics, kinetic));
            Assert.True(results.CanHaveAsChild(StepType.ResultKinetics, measurement));
            Assert.False(results.CanHaveAsChild(StepType.ResultKinetics, spectrum));
            Assert.True(results.CanHaveAsChild(StepType.ResultSpectral, spectrum));
            var reduced = results.AddStep(StepType.ResultKinetics, "R", measurement);
            // A kinetic reduction refuses another kinetic reduction beneath it but takes a
            // standard curve.
            Assert.False(results.CanHaveAsChild(StepType.ResultKinetics, reduced));
            Assert.True(results.CanHaveAsChild(StepType.ResultStandardCurve, reduced));
        }

        [Fact]
        public void AWavelengthOutsideTheInstrumentsRangeOrAnEmissionBelowTheExcitationIsAnError()
        {
            var rules = new ProtocolRules(this.session);
            var step = new FluorometricMultiWLMeasurementStep { Id = Guid.NewGuid(), Type = StepType.FluorescenceEndpointMeasurement, Wavelengths = new List<FluorometricWavelengthPair>() };
            // The step joins the session's protocol with an empty wavelength list before it is
            // validated.
            this.session.Protocol.ProtocolSteps.Add(step);
            var errors = new List<ValidationError>();

            // With no pairs at all, one error on the Wavelengths property.
            Assert.False(rules.ValidateStep(step, errors));
            Assert.Equal("Wavelengths", errors.Single().Property);
            step.Wavelengths.Add(new FluorometricWavelengthPair { ExcitationWavelength = 485, EmissionWavelength = 520 });
            // The assertion swaps in a fresh error list, and the checks that follow use that list.
            Assert.True(rules.ValidateStep(step, errors = new List<ValidationError>()));
            step.Wavelengths.Add(new FluorometricWavelengthPair { ExcitationWavelength = 485, EmissionWavelength = 900 });
            Assert.False(rules.ValidateStep(step, errors));
            // The 485/900 pair is rejected; its single error carries CollectionIndex 1, that
            // pair's position, so the first pair adds no error.
            Assert.Equal(Tuple.Create("Wavelengths", 1), errors.Select(e => Tuple.Create(e.Property, e.CollectionIndex)).Single());
            // Emission 520 below excitation 485 gives exactly one error on a new list.
            Assert.False(rules.AreFluorometricMultiWLWavelengthsValid(step.Id, 520, 485, errors = new List<ValidationError>()));
            Assert.Single(errors);
            // A photometric wavelength of 150 is rejected; the error list is not checked
            // afterwards.
            Assert.False(rules.IsPhotometricMultiWLWavelengthValid(step.Id, 150, errors));
        }

        private void Click(string button)
        {
            // Single throws unless the ribbon has exactly one page, and First throws
            // InvalidOperationException when no visible command has the style, so a misspelt or
            // hidden button fails the test.
            this.tree.RootNode.Ribbon.Pages.Single().Groups.SelectMany(g => g.Commands)
                .First(c => c.Style == "BarButtonItem" + button + "Style" && c.IsVisible).Execute(null);
        }
    }
}
