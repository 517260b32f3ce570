/*
 * Configures a fluorometric spectrum scan, where one wavelength stays fixed and the other is
 * swept. The header text names the swept wavelength, and the wavelength and step limits come from
 * the protocol rules for the current model.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public class FluorometricWavelengthScanningViewModel : WavelengthScanningViewModel<FluorometricSpectrumMeasurementStep>
    {
        #region Constructor

        public FluorometricWavelengthScanningViewModel(ProtocolStepViewModel<FluorometricSpectrumMeasurementStep> stepViewModel)
            : base(stepViewModel)
        {
        }
        #endregion Constructor

        #region Override

        protected override void UpdateHeaderText()
        {
            // The header names the swept wavelength, which is the opposite of the fixed one: a
            // fixed emission means an excitation scan.
            if (ModelOrDummy.FixedWavelengthType.HasValue)
            {
                HeaderText = (ModelOrDummy.FixedWavelengthType.Value == WavelengthType.Emission)
                    ? SessionModule.Resources.SessionModule.WavelengthExcitationScanningHeader
                    : SessionModule.Resources.SessionModule.WavelengthEmissionScanningHeader;
            }
            else
            {
                HeaderText = Reader_Domain.WavelengthScanningHeader;
            }
        }

        protected override void UpdateWavelengthLimits()
        {
            // The limits need both the rules and the model; without them the previous limits stay
            // unchanged.
            if (ProtocolRules == null || Model == null)
                return;

            int minExcitation, maxExcitation, minEmission, maxEmission;
            int minBothWavelength, maxBothWavelength;
            ValidationUtils.GetWavelengthLimits(ProtocolRules, Model, out minExcitation, out maxExcitation, out minEmission, out maxEmission, out minBothWavelength, out maxBothWavelength);

            // Step bounds and step-size bounds both use the range that is allowed for excitation
            // and emission alike.
            StepMin = minBothWavelength;
            StepMax = maxBothWavelength;
            StepSizeMin = minBothWavelength;
            StepSizeMax = maxBothWavelength;

            // The swept type is the one not fixed; when FixedWavelengthType is null or Excitation,
            // the emission limits are used.
            var type = Model.FixedWavelengthType == WavelengthType.Emission ? WavelengthType.Excitation : WavelengthType.Emission;

            WavelengthMinimum = type == WavelengthType.Excitation ? minExcitation : minEmission;
            WavelengthMaximum = type == WavelengthType.Excitation ? maxExcitation : maxEmission;
        }
        #endregion Override
    }
}
