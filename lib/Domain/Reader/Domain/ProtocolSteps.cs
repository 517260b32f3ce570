namespace Brimerel.MIP.Reader.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>Writes optional time spans as XML text, which the XML serializer cannot do itself.</summary>
    internal static class XmlTime
    {
        /// <summary>Returns the time as XML duration text, or null.</summary>
        public static string Write(TimeSpan? value)
        {
            return value.HasValue ? XmlConvert.ToString(value.Value) : null;
        }

        /// <summary>Reads XML duration text; null or empty gives null.</summary>
        public static TimeSpan? Read(string text)
        {
            return string.IsNullOrEmpty(text) ? (TimeSpan?)null : XmlConvert.ToTimeSpan(text);
        }
    }

    /// <summary>A step that measures the plate.</summary>
    public class MeasurementStep : ProtocolStep
    {
        /// <summary>Initializes a new instance of the <see cref="MeasurementStep"/> class.</summary>
        public MeasurementStep()
        {
            this.WellPoints = new List<WellGridPoint>();
        }

        /// <summary>Gets or sets whether several points are measured in each well.</summary>
        public bool IsMultipoint { get; set; }

        /// <summary>Gets or sets whether the whole well is scanned like a spot measurement.</summary>
        public bool? IsFluoroSpotEquivalentMeasurement { get; set; }

        /// <summary>Gets or sets the number of points across a well of the point grid.</summary>
        public int WellDiameterPointCount { get; set; }

        /// <summary>Gets or sets the measured points of the grid; empty for a single point.</summary>
        public List<WellGridPoint> WellPoints { get; set; }

        /// <summary>Gets or sets how many wells are measured as one group.</summary>
        public int MeasureGroupSize { get; set; }

        /// <summary>Gets or sets whether the plate moves continuously while measuring (fast mode).</summary>
        public bool ContinuousMode { get; set; }

        /// <summary>Gets or sets the measurement time per well.</summary>
        [XmlIgnore]
        public TimeSpan? SamplingTime { get; set; }

        /// <summary>Gets or sets the interval between filters.</summary>
        [XmlIgnore]
        public TimeSpan? FilterInterval { get; set; }

        /// <summary>Gets or sets the wait before measuring.</summary>
        [XmlIgnore]
        public TimeSpan? LagTime { get; set; }

        /// <summary>Gets or sets <see cref="SamplingTime"/> as written in the file.</summary>
        [XmlElement("SamplingTime")]
        public string SamplingTimeText { get { return XmlTime.Write(this.SamplingTime); } set { this.SamplingTime = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="FilterInterval"/> as written in the file.</summary>
        [XmlElement("FilterInterval")]
        public string FilterIntervalText { get { return XmlTime.Write(this.FilterInterval); } set { this.FilterInterval = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="LagTime"/> as written in the file.</summary>
        [XmlElement("LagTime")]
        public string LagTimeText { get { return XmlTime.Write(this.LagTime); } set { this.LagTime = XmlTime.Read(value); } }

        /// <summary>Returns the point grid, at least <paramref name="minimumSize"/> points across, with the measured points set.</summary>
        public bool[,] GetTwoDimensionalWellPointGrid(int minimumSize)
        {
            var size = Math.Max(Math.Max(this.WellDiameterPointCount, minimumSize), this.WellPoints.Select(p => Math.Max(p.X, p.Y) + 1).DefaultIfEmpty(0).Max());
            var grid = new bool[size, size];
            foreach (var point in this.WellPoints)
            {
                grid[point.X, point.Y] = true;
            }

            return grid;
        }

        /// <summary>Measures the points set in the grid.</summary>
        public void SetMultiPointMeasurementGrid(bool[,] grid)
        {
            this.WellDiameterPointCount = grid.GetLength(0);
            this.WellPoints = new List<WellGridPoint>();
            for (var x = 0; x < grid.GetLength(0); x++)
            {
                for (var y = 0; y < grid.GetLength(1); y++)
                {
                    if (grid[x, y])
                    {
                        this.WellPoints.Add(new WellGridPoint { X = x, Y = y });
                    }
                }
            }
        }

        /// <summary>Sets a point grid of the given size; all points inside the well circle are measured
        /// when <paramref name="selectAll"/> or a spot equivalent measurement asks for it, else the points kept fit the grid.</summary>
        public void SetMultiPointMeasurementGrid(int gridSize, bool fluoroSpotEquivalent, bool selectAll)
        {
            var kept = this.WellPoints.Where(p => p.X < gridSize && p.Y < gridSize).ToList();
            this.WellDiameterPointCount = gridSize;
            if (selectAll || fluoroSpotEquivalent || kept.Count == 0)
            {
                var grid = new bool[gridSize, gridSize];
                var r = gridSize / 2.0;
                for (var x = 0; x < gridSize; x++)
                {
                    for (var y = 0; y < gridSize; y++)
                    {
                        grid[x, y] = Math.Pow(x + 0.5 - r, 2) + Math.Pow(y + 0.5 - r, 2) <= r * r;
                    }
                }

                this.SetMultiPointMeasurementGrid(grid);
            }
            else
            {
                this.WellPoints = kept;
            }
        }

        /// <summary>Measures one point in the middle of each well.</summary>
        public void SetSinglePointMeasurement()
        {
            this.WellPoints = new List<WellGridPoint>();
            this.WellDiameterPointCount = 0;
        }
    }

    /// <summary>Absorbance measurement.</summary>
    public abstract class PhotometricMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets whether absorbances are corrected to a 1 cm path length.</summary>
        public bool PathLenghtCorrection { get; set; }

        /// <summary>Gets or sets whether transmittance is shown with the results.</summary>
        public bool UseTransmittance { get; set; }
    }

    /// <summary>Absorbance measurement through filters.</summary>
    public class PhotometricFilterMeasurementStep : PhotometricMeasurementStep
    {
        /// <summary>Gets or sets the filters.</summary>
        public List<PhotometricFilter> Filters { get; set; }
    }

    /// <summary>Absorbance measurement at several wavelengths.</summary>
    public class PhotometricMultiWavelengthMeasurementStep : PhotometricMeasurementStep
    {
        /// <summary>Gets or sets the wavelengths.</summary>
        public List<PhotometricWavelength> Wavelengths { get; set; }

        /// <summary>Returns the wavelengths in ascending order.</summary>
        public IEnumerable<PhotometricWavelength> GetWavelengths()
        {
            return (this.Wavelengths ?? new List<PhotometricWavelength>()).OrderBy(w => w.Wavelength).ToList();
        }
    }

    /// <summary>Absorbance spectrum scan.</summary>
    public class PhotometricSpectrumMeasurementStep : PhotometricMeasurementStep
    {
        /// <summary>Gets or sets the first wavelength.</summary>
        public int StartWavelength { get; set; }

        /// <summary>Gets or sets the last wavelength.</summary>
        public int EndWavelength { get; set; }

        /// <summary>Gets or sets the wavelength step.</summary>
        public int StepSize { get; set; }
    }

    /// <summary>Fluorescence measurement through filter pairs.</summary>
    public class FluorometricFilterMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets the filter pairs.</summary>
        public List<FluorometricFilterPair> Filters { get; set; }

        /// <summary>Gets or sets the beam size.</summary>
        public BeamType Beam { get; set; }

        /// <summary>Returns the filter pairs by excitation, then emission position.</summary>
        public IEnumerable<FluorometricFilterPair> GetFilters()
        {
            return (this.Filters ?? new List<FluorometricFilterPair>()).OrderBy(f => f.ExcitationPosition).ThenBy(f => f.EmissionPosition).ToList();
        }
    }

    /// <summary>Fluorescence measurement at several wavelength pairs.</summary>
    public class FluorometricMultiWLMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets the wavelength pairs.</summary>
        public List<FluorometricWavelengthPair> Wavelengths { get; set; }

        /// <summary>Gets or sets the excitation bandwidth.</summary>
        public BandwidthSelection ExcitationBandwidth { get; set; }

        /// <summary>Gets or sets the optics.</summary>
        public ReadingType Reading { get; set; }

        /// <summary>Gets or sets the dynamic range.</summary>
        public DynamicRangeType DynamicRange { get; set; }

        /// <summary>Returns the pairs by excitation, then emission wavelength.</summary>
        public IEnumerable<FluorometricWavelengthPair> GetWavelengths()
        {
            return (this.Wavelengths ?? new List<FluorometricWavelengthPair>()).OrderBy(w => w.ExcitationWavelength).ThenBy(w => w.EmissionWavelength).ToList();
        }
    }

    /// <summary>Fluorescence spectrum scan.</summary>
    public class FluorometricSpectrumMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets the excitation bandwidth.</summary>
        public BandwidthSelection ExcitationBandwidth { get; set; }

        /// <summary>Gets or sets the optics.</summary>
        public ReadingType Reading { get; set; }

        /// <summary>Gets or sets the wavelength held fixed.</summary>
        public int? FixedWavelength { get; set; }

        /// <summary>Gets or sets which side is held fixed.</summary>
        public WavelengthType? FixedWavelengthType { get; set; }

        /// <summary>Gets or sets the dynamic range.</summary>
        public DynamicRangeType DynamicRange { get; set; }

        /// <summary>Gets or sets the first scanned wavelength.</summary>
        public int StartWavelength { get; set; }

        /// <summary>Gets or sets the last scanned wavelength.</summary>
        public int EndWavelength { get; set; }

        /// <summary>Gets or sets the wavelength step.</summary>
        public int StepSize { get; set; }
    }

    /// <summary>Luminescence measurement.</summary>
    public class LuminometricMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets the emission filters.</summary>
        public List<LuminometricFilter> Filters { get; set; }

        /// <summary>Gets or sets the wavelengths of a normal (unfiltered) measurement.</summary>
        public List<LuminometricWavelength> Wavelengths { get; set; }

        /// <summary>Gets or sets whether the measurement is unfiltered.</summary>
        public bool Normal { get; set; }

        /// <summary>Gets or sets whether the smaller aperture is used.</summary>
        public bool UseSmallerAperture { get; set; }

        /// <summary>Gets or sets the dynamic range of the luminometric module.</summary>
        public LuminometricDynamicRangeType LuminoModuleDynamicRange { get; set; }

        /// <summary>Gets or sets <see cref="LuminoModuleDynamicRange"/> under the name its validation errors carry.</summary>
        [XmlIgnore]
        public LuminometricDynamicRangeType DynamicRange
        {
            get { return this.LuminoModuleDynamicRange; }
            set { this.LuminoModuleDynamicRange = value; }
        }

        /// <summary>Returns the filters by position.</summary>
        public IEnumerable<LuminometricFilter> GetFilters()
        {
            return (this.Filters ?? new List<LuminometricFilter>()).OrderBy(f => f.FilterPosition).ToList();
        }
    }

    /// <summary>Luminescence spectrum scan.</summary>
    public class LuminometricSpectrumMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets the dynamic range.</summary>
        public DynamicRangeType DynamicRange { get; set; }

        /// <summary>Gets or sets the first wavelength.</summary>
        public int StartWavelength { get; set; }

        /// <summary>Gets or sets the last wavelength.</summary>
        public int EndWavelength { get; set; }

        /// <summary>Gets or sets the wavelength step.</summary>
        public int StepSize { get; set; }
    }

    /// <summary>Time resolved fluorescence measurement with a monochromator.</summary>
    public abstract class TRFMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets the excitation bandwidth.</summary>
        public BandwidthSelection ExcitationBandwidth { get; set; }

        /// <summary>Gets or sets the optics.</summary>
        public ReadingType Reading { get; set; }
    }

    /// <summary>Time resolved fluorescence at several wavelength pairs.</summary>
    public class TRFMultiWLMeasurementStep : TRFMeasurementStep
    {
        /// <summary>Gets or sets the wavelength pairs.</summary>
        public List<TRFWavelengthPair> Wavelengths { get; set; }

        /// <summary>Gets or sets the dynamic range.</summary>
        public DynamicRangeType DynamicRange { get; set; }

        /// <summary>Returns the pairs by excitation, then emission wavelength.</summary>
        public IEnumerable<TRFWavelengthPair> GetWavelengths()
        {
            return (this.Wavelengths ?? new List<TRFWavelengthPair>()).OrderBy(w => w.ExcitationWavelength).ThenBy(w => w.EmissionWavelength).ToList();
        }
    }

    /// <summary>Time resolved fluorescence spectrum scan.</summary>
    public class TRFSpectrumMeasurementStep : TRFMeasurementStep
    {
        /// <summary>Gets or sets the wavelength held fixed.</summary>
        public int? FixedWavelength { get; set; }

        /// <summary>Gets or sets which side is held fixed.</summary>
        public WavelengthType? FixedWavelengthType { get; set; }

        /// <summary>Gets or sets the delay in microseconds.</summary>
        public int? Delay { get; set; }

        /// <summary>Gets or sets the integration time in microseconds.</summary>
        public int? Integration { get; set; }

        /// <summary>Gets or sets the dynamic range.</summary>
        public DynamicRangeType DynamicRange { get; set; }

        /// <summary>Gets or sets the first scanned wavelength.</summary>
        public int StartWavelength { get; set; }

        /// <summary>Gets or sets the last scanned wavelength.</summary>
        public int EndWavelength { get; set; }

        /// <summary>Gets or sets the wavelength step.</summary>
        public int StepSize { get; set; }
    }

    /// <summary>Time resolved fluorescence through filter pairs.</summary>
    public class TRFFilterMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets the filter pairs.</summary>
        public List<TRFFilterPair> Filters { get; set; }

        /// <summary>Gets or sets the dynamic range.</summary>
        public LuminometricDynamicRangeType DynamicRange { get; set; }

        /// <summary>Returns the pairs by emission filter position.</summary>
        public IEnumerable<TRFFilterPair> GetFilters()
        {
            return (this.Filters ?? new List<TRFFilterPair>()).OrderBy(f => f.EmissionFilter != null ? f.EmissionFilter.FilterPosition : 0).ToList();
        }
    }

    /// <summary>Alpha technology measurement.</summary>
    public class AlphaFilterMeasurementStep : MeasurementStep
    {
        /// <summary>Gets or sets the emission filters.</summary>
        public List<AlphaFilter> Filters { get; set; }

        /// <summary>Gets or sets whether the smaller aperture is used.</summary>
        public bool? UseSmallerAperture { get; set; }

        /// <summary>Gets or sets the excitation time.</summary>
        [XmlIgnore]
        public TimeSpan? ExcitationTime { get; set; }

        /// <summary>Gets or sets the delay between excitation and emission.</summary>
        [XmlIgnore]
        public TimeSpan? Delay { get; set; }

        /// <summary>Gets or sets the integration time.</summary>
        [XmlIgnore]
        public TimeSpan? IntegrationTime { get; set; }

        /// <summary>Gets or sets <see cref="ExcitationTime"/> as written in the file.</summary>
        [XmlElement("ExcitationTime")]
        public string ExcitationTimeText { get { return XmlTime.Write(this.ExcitationTime); } set { this.ExcitationTime = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="Delay"/> as written in the file.</summary>
        [XmlElement("Delay")]
        public string DelayText { get { return XmlTime.Write(this.Delay); } set { this.Delay = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="IntegrationTime"/> as written in the file.</summary>
        [XmlElement("IntegrationTime")]
        public string IntegrationTimeText { get { return XmlTime.Write(this.IntegrationTime); } set { this.IntegrationTime = XmlTime.Read(value); } }

        /// <summary>Returns the filters by position.</summary>
        public IEnumerable<AlphaFilter> GetFilters()
        {
            return (this.Filters ?? new List<AlphaFilter>()).OrderBy(f => f.FilterPosition).ToList();
        }
    }

    /// <summary>Limits the following steps to some wells.</summary>
    public class AreaDefinitionStep : ProtocolStep
    {
        /// <summary>Initializes a new instance of the <see cref="AreaDefinitionStep"/> class.</summary>
        public AreaDefinitionStep()
        {
            this.WellLocations = new List<WellLocation>();
        }

        /// <summary>Gets or sets the selected wells.</summary>
        public List<WellLocation> WellLocations { get; set; }
    }

    /// <summary>Runs the enclosed steps well by well.</summary>
    public class WellLoopStep : ProtocolStep
    {
        /// <summary>Gets or sets how many wells a block has.</summary>
        public short? WellCount { get; set; }

        /// <summary>Gets or sets the time between blocks.</summary>
        [XmlIgnore]
        public TimeSpan? BlockInterval { get; set; }

        /// <summary>Gets or sets <see cref="BlockInterval"/> as written in the file.</summary>
        [XmlElement("BlockInterval")]
        public string BlockIntervalText { get { return XmlTime.Write(this.BlockInterval); } set { this.BlockInterval = XmlTime.Read(value); } }
    }

    /// <summary>Repeats the enclosed steps.</summary>
    public class KineticLoopStep : ProtocolStep
    {
        /// <summary>Gets or sets the number of iterations, or null when <see cref="TotalDuration"/> decides.</summary>
        public int? LoopCount { get; set; }

        /// <summary>Gets or sets whether the plate is shaken between iterations.</summary>
        public bool? BackGroundShake { get; set; }

        /// <summary>Gets or sets whether the shaking is continuous rather than on/off.</summary>
        public bool? IsContinuousShake { get; set; }

        /// <summary>Gets or sets the shake force.</summary>
        public ShakingForce? ShakeForce { get; set; }

        /// <summary>Gets or sets the shake speed.</summary>
        public ShakeSpeed? ShakeSpeed { get; set; }

        /// <summary>Gets or sets the shake frequency in rpm.</summary>
        public int? ShakeFrequency { get; set; }

        /// <summary>Gets or sets the time between iterations.</summary>
        [XmlIgnore]
        public TimeSpan? IterationInterval { get; set; }

        /// <summary>Gets or sets the total duration, or null when <see cref="LoopCount"/> decides.</summary>
        [XmlIgnore]
        public TimeSpan? TotalDuration { get; set; }

        /// <summary>Gets or sets the shaking time of an on/off cycle.</summary>
        [XmlIgnore]
        public TimeSpan? ShakeOnTime { get; set; }

        /// <summary>Gets or sets the pause time of an on/off cycle.</summary>
        [XmlIgnore]
        public TimeSpan? ShakeOffTime { get; set; }

        /// <summary>Gets or sets <see cref="IterationInterval"/> as written in the file.</summary>
        [XmlElement("IterationInterval")]
        public string IterationIntervalText { get { return XmlTime.Write(this.IterationInterval); } set { this.IterationInterval = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="TotalDuration"/> as written in the file.</summary>
        [XmlElement("TotalDuration")]
        public string TotalDurationText { get { return XmlTime.Write(this.TotalDuration); } set { this.TotalDuration = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="ShakeOnTime"/> as written in the file.</summary>
        [XmlElement("ShakeOnTime")]
        public string ShakeOnTimeText { get { return XmlTime.Write(this.ShakeOnTime); } set { this.ShakeOnTime = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="ShakeOffTime"/> as written in the file.</summary>
        [XmlElement("ShakeOffTime")]
        public string ShakeOffTimeText { get { return XmlTime.Write(this.ShakeOffTime); } set { this.ShakeOffTime = XmlTime.Read(value); } }

        /// <summary>Returns the shake frequency in rpm (0 if not set).</summary>
        public int GetShakeSpeedRpm()
        {
            return this.ShakeFrequency ?? 0;
        }

        /// <summary>Sets the shake frequency in rpm.</summary>
        public void SetShakeSpeedRpm(int rpm)
        {
            this.ShakeFrequency = rpm;
        }
    }

    /// <summary>Shakes the plate.</summary>
    public class ShakeStep : ProtocolStep
    {
        /// <summary>Gets or sets the shake mode.</summary>
        public ShakeType? ShakeType { get; set; }

        /// <summary>Gets or sets the shake force.</summary>
        public ShakingForce? Force { get; set; }

        /// <summary>Gets or sets the shake speed.</summary>
        public ShakeSpeed? Speed { get; set; }

        /// <summary>Gets or sets the shake frequency in rpm.</summary>
        public int? Frequency { get; set; }

        /// <summary>Gets or sets whether shaking goes on after the step.</summary>
        public ShakeEndType ShakeEnd { get; set; }

        /// <summary>Gets or sets the shake duration.</summary>
        [XmlIgnore]
        public TimeSpan? ShakeDuration { get; set; }

        /// <summary>Gets or sets the shaking time of an on/off cycle.</summary>
        [XmlIgnore]
        public TimeSpan? OnTime { get; set; }

        /// <summary>Gets or sets the pause time of an on/off cycle.</summary>
        [XmlIgnore]
        public TimeSpan? OffTime { get; set; }

        /// <summary>Gets or sets <see cref="ShakeDuration"/> as written in the file.</summary>
        [XmlElement("ShakeDuration")]
        public string ShakeDurationText { get { return XmlTime.Write(this.ShakeDuration); } set { this.ShakeDuration = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="OnTime"/> as written in the file.</summary>
        [XmlElement("OnTime")]
        public string OnTimeText { get { return XmlTime.Write(this.OnTime); } set { this.OnTime = XmlTime.Read(value); } }

        /// <summary>Gets or sets <see cref="OffTime"/> as written in the file.</summary>
        [XmlElement("OffTime")]
        public string OffTimeText { get { return XmlTime.Write(this.OffTime); } set { this.OffTime = XmlTime.Read(value); } }

        /// <summary>Returns the shake frequency in rpm (0 if not set).</summary>
        public int GetShakeSpeedRpm()
        {
            return this.Frequency ?? 0;
        }

        /// <summary>Sets the shake frequency in rpm.</summary>
        public void SetShakeSpeedRpm(int rpm)
        {
            this.Frequency = rpm;
        }
    }

    /// <summary>Pauses the run for a time or until the user continues.</summary>
    public class PauseStep : ProtocolStep
    {
        /// <summary>Gets or sets the message shown.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets whether the user continues the run.</summary>
        public bool? UserAction { get; set; }

        /// <summary>Gets or sets whether the run continues when the time expires.</summary>
        public bool TimeExpired { get; set; }

        /// <summary>Gets or sets the pause time.</summary>
        [XmlIgnore]
        public TimeSpan? PauseTime { get; set; }

        /// <summary>Gets or sets <see cref="PauseTime"/> as written in the file.</summary>
        [XmlElement("PauseTime")]
        public string PauseTimeText { get { return XmlTime.Write(this.PauseTime); } set { this.PauseTime = XmlTime.Read(value); } }
    }

    /// <summary>Dispenses liquid into the wells.</summary>
    public class DispenseStep : ProtocolStep
    {
        /// <summary>Gets or sets the dispenser number.</summary>
        public int Dispenser { get; set; }

        /// <summary>Gets or sets the volume in microliters.</summary>
        public int Volume { get; set; }

        /// <summary>Gets or sets the dispensing speed.</summary>
        public DispensingSpeedSelection SelectedSpeed { get; set; }

        /// <summary>Gets or sets the tip position.</summary>
        public DispenserTipPosition Position { get; set; }

        /// <summary>Gets or sets whether the tip is primed before dispensing.</summary>
        public bool PrimeTip { get; set; }

        /// <summary>Gets or sets the kinetic iteration at which to dispense.</summary>
        public int MeasurementIteration { get; set; }

        /// <summary>Gets or sets the reading at which to dispense.</summary>
        public int Reading { get; set; }
    }

    /// <summary>Takes the plate in.</summary>
    public class PlateInStep : ProtocolStep
    {
    }

    /// <summary>Takes the plate out.</summary>
    public class PlateOutStep : ProtocolStep
    {
    }
}
