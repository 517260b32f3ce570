/*
 * Checks StepNameProvider.GetDefaultName: a step type maps to its resource name, followed by the
 * lowest number not yet used by a step with that name.
 */
namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
    using Xunit;
    using Strings = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    /// <summary>
    /// Default names of added steps: the ribbon's step type names the step as the tree's does, with the lowest free number.
    /// </summary>
    public class StepNameProviderTests
    {
        [Fact]
        public void AStepAddedFromTheRibbonTakesItsKindsNameAndTheFirstFreeNumber()
        {
            var shake = Strings.ProtocolStepNameShake;
            // Numbers 1 and 3 are taken under the shake name; "x 2" has another name, so it does
            // not block 2.
            var steps = new[] { shake + " 1", shake + " 3", "x 2" }.Select(n => new ShakeStep { Name = n });

            // 1 is taken and 2 is free, so 2 is chosen before 4.
            Assert.Equal(shake + " 2", StepNameProvider.GetDefaultName(StepType.ShakingControlDevice, steps));
            // With no steps the first number is 1, for result and protocol step types alike.
            Assert.Equal(Strings.ResultStepNameAverageSDCV + " 1", StepNameProvider.GetDefaultName(StepType.ResultStatistics, new ResultStep[0]));
            Assert.Equal(Strings.ProtocolStepNamePhotometricMeasurement + " 1", StepNameProvider.GetDefaultName(StepType.AbsorbanceEndpointMeasurement, new Step[0]));
            Assert.Equal(Strings.ProtocolStepNameFluorometricSpectrum + " 1", StepNameProvider.GetDefaultName(StepType.FluorescenceSpectrum, new Step[0]));
            Assert.Equal(Strings.ProtocolStepNameFluorometricMeasurement + " 1", StepNameProvider.GetDefaultName(StepType.FluorescenceEndpointMeasurement, new Step[0]));
        }
    }
}
