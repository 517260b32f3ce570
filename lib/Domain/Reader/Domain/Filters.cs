namespace Brimerel.MIP.Reader.Domain
{
    using Brimerel.MIP.Platform.Domain;

    /// <summary>An excitation/emission filter pair an instrument module holds.</summary>
    public class FilterPair
    {
        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the excitation filter position (0 if none).</summary>
        public int ExcitationPosition { get; set; }

        /// <summary>Gets or sets the excitation wavelength.</summary>
        public int ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission filter position (0 if none).</summary>
        public int EmissionPosition { get; set; }

        /// <summary>Gets or sets the emission wavelength.</summary>
        public int EmissionWavelength { get; set; }

        /// <summary>Gets or sets the scaling factor with the normal beam.</summary>
        public double ScalingFactorNormal { get; set; }

        /// <summary>Gets or sets the scaling factor with the small beam.</summary>
        public double ScalingFactorSmall { get; set; }
    }

    /// <summary>A filter chosen for a measurement.</summary>
    public abstract class MeasurementFilter : Entity
    {
        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the position in the filter container.</summary>
        public int FilterPosition { get; set; }

        /// <summary>Gets or sets the wavelength.</summary>
        public int Wavelength { get; set; }

        /// <summary>Gets or sets the bandwidth.</summary>
        public int Bandwidth { get; set; }
    }

    /// <summary>Photometric filter.</summary>
    public class PhotometricFilter : MeasurementFilter
    {
    }

    /// <summary>Luminometric emission filter.</summary>
    public class LuminometricFilter : MeasurementFilter
    {
    }

    /// <summary>TRF emission filter.</summary>
    public class TRFFilter : MeasurementFilter
    {
    }

    /// <summary>Alpha technology emission filter.</summary>
    public class AlphaFilter : MeasurementFilter
    {
    }

    /// <summary>Fluorometric excitation/emission filter pair chosen for a measurement.</summary>
    public class FluorometricFilterPair : Entity
    {
        /// <summary>Gets or sets the excitation filter position.</summary>
        public int ExcitationPosition { get; set; }

        /// <summary>Gets or sets the excitation wavelength.</summary>
        public int ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission filter position.</summary>
        public int EmissionPosition { get; set; }

        /// <summary>Gets or sets the emission wavelength.</summary>
        public int EmissionWavelength { get; set; }

        /// <summary>Gets or sets the scaling factor with the normal beam.</summary>
        public double ScalingFactorNormal { get; set; }

        /// <summary>Gets or sets the scaling factor with the small beam.</summary>
        public double ScalingFactorSmall { get; set; }
    }

    /// <summary>TRF filter pair with its timing.</summary>
    public class TRFFilterPair : Entity
    {
        /// <summary>Gets or sets the emission filter.</summary>
        public TRFFilter EmissionFilter { get; set; }

        /// <summary>Gets or sets the delay in microseconds.</summary>
        public int Delay { get; set; }

        /// <summary>Gets or sets the integration time in microseconds.</summary>
        public int Integration { get; set; }
    }

    /// <summary>Photometric wavelength.</summary>
    public class PhotometricWavelength : Entity
    {
        /// <summary>Gets or sets the wavelength.</summary>
        public int Wavelength { get; set; }
    }

    /// <summary>Luminometric wavelength.</summary>
    public class LuminometricWavelength : Entity
    {
    }

    /// <summary>Fluorometric excitation/emission wavelength pair.</summary>
    public class FluorometricWavelengthPair : Entity
    {
        /// <summary>Gets or sets the excitation wavelength.</summary>
        public int ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission wavelength.</summary>
        public int EmissionWavelength { get; set; }
    }

    /// <summary>TRF excitation/emission wavelength pair with its timing.</summary>
    public class TRFWavelengthPair : FluorometricWavelengthPair
    {
        /// <summary>Gets or sets the delay in microseconds.</summary>
        public int Delay { get; set; }

        /// <summary>Gets or sets the integration time in microseconds.</summary>
        public int Integration { get; set; }
    }

    /// <summary>A measured point of the grid inside a well.</summary>
    public class WellGridPoint
    {
        /// <summary>Gets or sets the column.</summary>
        public int X { get; set; }

        /// <summary>Gets or sets the row.</summary>
        public int Y { get; set; }
    }

    /// <summary>A well selected by an area definition.</summary>
    public class WellLocation : Entity
    {
        /// <summary>Gets or sets the plate.</summary>
        public Plate Plate { get; set; }

        /// <summary>Gets or sets the well coordinate.</summary>
        public WellCoordinate Coordinate { get; set; }
    }
}
