/*
 * Specializes wavelength scanning for TRF spectrum steps, where one wavelength is held fixed and
 * the other is scanned. The base picks the scanned side from the step type; here both the header
 * text and the wavelength range follow the step's FixedWavelengthType. Step limits are still taken
 * from ValidationUtils.GetWavelengthLimits. Writing WavelengthMinimum and WavelengthMaximum goes
 * through the base setters, so the start and end wavelengths are clamped and re-snapped there.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    #region Namespace Inclusions

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Resources;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

    #endregion

    /// <summary>
    /// Implements the ViewModel for controls editing measurement steps
    /// supporting the spectrum scan feature (using a measurement as parameter instead of a protocol step).
    /// </summary>  
    public class TrfWavelengthScanningViewModel : WavelengthScanningViewModel<TRFSpectrumMeasurementStep>
    {
        #region Constructors and Finalizer

        /// <summary>
        /// Initializes a new instance of the <see cref="TrfWavelengthScanningViewModel"/> class.
        /// </summary>
        /// <param name="stepViewModel">The ViewModel being displayed by this control.</param>
        public TrfWavelengthScanningViewModel(ProtocolStepViewModel<TRFSpectrumMeasurementStep> stepViewModel)
            : base(stepViewModel)
        {
        }

        #endregion

        /// <summary>
        /// The header names the scanned side, which is the opposite of the fixed one; with no fixed
        /// type, the generic scanning header is used.
        /// </summary>
        protected override void UpdateHeaderText()
        {
            if(this.ModelOrDummy.FixedWavelengthType.HasValue)
            {
                // For example, with Emission fixed the excitation scanning header is shown, and
                // with any other fixed type the emission scanning header is shown.
                this.HeaderText = this.ModelOrDummy.FixedWavelengthType.Value == WavelengthType.Emission ? Brimerel.MIP.UI.SessionModule.Resources.SessionModule.WavelengthExcitationScanningHeader : Brimerel.MIP.UI.SessionModule.Resources.SessionModule.WavelengthEmissionScanningHeader;

                return;
            }

            this.HeaderText = Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.WavelengthScanningHeader;
        }

        /// <summary>
        /// Same as the base except that the range is chosen by the fixed wavelength type rather
        /// than the step type, so this override never throws NotSupportedException.
        /// </summary>
        protected override void UpdateWavelengthLimits()
        {
            if(this.ProtocolRules == null || this.Model == null)
            {
                return;
            }

            int lowerBoundaryExcitation;
            int upperBoundaryExcitation;
            int lowerBoundaryEmission;
            int upperBoundaryEmission;
            int stepMin;
            int stepMax;

            ValidationUtils.GetWavelengthLimits(this.ProtocolRules, this.Model, out lowerBoundaryExcitation, out upperBoundaryExcitation, out lowerBoundaryEmission, out upperBoundaryEmission, out stepMin, out stepMax);

            this.StepMin = stepMin;
            this.StepMax = stepMax;
            this.StepSizeMin = stepMin;
            this.StepSizeMax = stepMax;

            // A lifted nullable comparison: only a fixed Emission selects Excitation, while a
            // fixed Excitation or no fixed type at all selects Emission.
            var wavelengthType = this.ModelOrDummy.FixedWavelengthType == WavelengthType.Emission ? WavelengthType.Excitation : WavelengthType.Emission;

            // Adjust wavelength limits
            this.WavelengthMinimum = wavelengthType == WavelengthType.Excitation ? lowerBoundaryExcitation : lowerBoundaryEmission;
            // Assigning the minimum before the maximum matches the base, where each setter clamps
            // the start or the cached end against its own bound.
            this.WavelengthMaximum = wavelengthType == WavelengthType.Excitation ? upperBoundaryExcitation : upperBoundaryEmission;
        }
    }
}
