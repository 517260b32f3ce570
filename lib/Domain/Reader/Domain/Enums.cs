namespace Brimerel.MIP.Reader.Domain
{
    using System;

    /// <summary>Number format of calculated values.</summary>
    public enum CalculatedDataNumberFormatType
    {
        /// <summary>General format.</summary>
        General,
        /// <summary>Fixed number of decimals.</summary>
        Fixed,
        /// <summary>Scientific notation.</summary>
        Scientific,
        /// <summary>Significant figures.</summary>
        ESignificantFigure,
        /// <summary>Exact value, not rounded.</summary>
        Exact,
        /// <summary>Same as <see cref="Fixed"/>.</summary>
        FixedDecimal = Fixed,
        /// <summary>Same as <see cref="General"/>.</summary>
        Normal = General,
        /// <summary>Same as <see cref="General"/>.</summary>
        Value = General,
        /// <summary>Same as <see cref="General"/>.</summary>
        NumberFormatForDisplay = General,
        /// <summary>Same as <see cref="ESignificantFigure"/>.</summary>
        Much = ESignificantFigure,
        /// <summary>Same as <see cref="Fixed"/>.</summary>
        Absorbance = Fixed,
        /// <summary>Same as <see cref="Fixed"/>.</summary>
        Percentage = Fixed,
        /// <summary>Same as <see cref="Fixed"/>.</summary>
        OnePoint = Fixed,
        /// <summary>Same as <see cref="Fixed"/>.</summary>
        TwoPoint = Fixed,
    }

    /// <summary>Kinds of data a result column carries.</summary>
    public enum CalculationDataType
    {
        /// <summary>The value.</summary>
        Value,
        /// <summary>The measured value.</summary>
        MeasValue,
        /// <summary>The measurement value.</summary>
        MeasurementValue,
        /// <summary>The absorbance.</summary>
        Abs,
        /// <summary>The absolute value.</summary>
        Absolute,
        /// <summary>The absorbance.</summary>
        Absorbance,
        /// <summary>The administration data.</summary>
        Administration,
        /// <summary>The average.</summary>
        Average,
        /// <summary>The plate barcode.</summary>
        Barcode,
        /// <summary>The blank subtracted value.</summary>
        BlankSubtracted,
        /// <summary>The blanked absorbance.</summary>
        BlankedAbs,
        /// <summary>The coefficient of variation.</summary>
        CV,
        /// <summary>The coefficient of variation.</summary>
        Cv,
        /// <summary>The coefficient of variation.</summary>
        CoefficientOfVariation,
        /// <summary>The calculated concentration.</summary>
        CalcConcentration,
        /// <summary>The iteration of the calculation.</summary>
        CalculationIteration,
        /// <summary>The category.</summary>
        Category,
        /// <summary>The classification category.</summary>
        ClassificationCategory,
        /// <summary>The concentration.</summary>
        Concentration,
        /// <summary>The well coordinate.</summary>
        Coordinate,
        /// <summary>The corrected absorbance.</summary>
        CorrectedAbs,
        /// <summary>The corrected absorbance.</summary>
        CorrectedAbsorbance,
        /// <summary>A custom column.</summary>
        CustomCol,
        /// <summary>The date and time of the cycle.</summary>
        CycleDateTime,
        /// <summary>The dilution.</summary>
        Dilution,
        /// <summary>The dilution factor.</summary>
        DilutionFactor,
        /// <summary>A plain number.</summary>
        Double,
        /// <summary>The emission wavelength.</summary>
        Emission,
        /// <summary>The whole sample.</summary>
        EntireSample,
        /// <summary>The excitation wavelength.</summary>
        Excitation,
        /// <summary>The excitation wavelength.</summary>
        Exitation,
        /// <summary>The concentration read from the curve.</summary>
        FittedConcentration,
        /// <summary>The flash frequencies.</summary>
        FlashFrequencies,
        /// <summary>The group.</summary>
        Group,
        /// <summary>The upper limit.</summary>
        HigherLimit,
        /// <summary>The intercept.</summary>
        Intercept,
        /// <summary>The kinetic iteration.</summary>
        Iteration,
        /// <summary>The classification category column.</summary>
        Iti,
        /// <summary>The kinetic rate.</summary>
        KineticRate,
        /// <summary>The kinetic reading.</summary>
        KineticReading,
        /// <summary>The kinetic results.</summary>
        KineticResults,
        /// <summary>The kinetic time.</summary>
        KineticTime,
        /// <summary>The kinetic data.</summary>
        Kinetics,
        /// <summary>The measured background.</summary>
        MeasurementBackgroundValue,
        /// <summary>The measurement time.</summary>
        MeasurementTime,
        /// <summary>The transmittance of merged data.</summary>
        MergedTransmittance,
        /// <summary>The message.</summary>
        Message,
        /// <summary>The OP count.</summary>
        OPCount,
        /// <summary>The offset.</summary>
        Offset,
        /// <summary>The percentage.</summary>
        Percent,
        /// <summary>The plate.</summary>
        Plate,
        /// <summary>The plate cases.</summary>
        PlateCases,
        /// <summary>The quality control verdict.</summary>
        QCResult,
        /// <summary>The quality control rule.</summary>
        QCRule,
        /// <summary>The coefficient of determination.</summary>
        R2,
        /// <summary>The rate.</summary>
        Rate,
        /// <summary>The reading.</summary>
        Reading,
        /// <summary>The replicates.</summary>
        Replicas,
        /// <summary>The index of the result.</summary>
        ResultIndex,
        /// <summary>The maximum rate.</summary>
        RmaxRate,
        /// <summary>The relative standard deviation.</summary>
        Rsd,
        /// <summary>The rule.</summary>
        Rule,
        /// <summary>The standard deviation.</summary>
        SD,
        /// <summary>The standard deviation.</summary>
        StandardDeviation,
        /// <summary>The SD quality control rule.</summary>
        SDQCRule,
        /// <summary>The sample.</summary>
        Sample,
        /// <summary>The sample type.</summary>
        SampleType,
        /// <summary>The sample volume.</summary>
        SampleVolume,
        /// <summary>The sample group.</summary>
        Samplegroup,
        /// <summary>The serial number.</summary>
        SerialNumber,
        /// <summary>The slope.</summary>
        Slope,
        /// <summary>The slope rate.</summary>
        SlopeRate,
        /// <summary>The slopes.</summary>
        Slopes,
        /// <summary>The given standard concentration.</summary>
        StandardConcentration,
        /// <summary>The time.</summary>
        Time,
        /// <summary>The top left well.</summary>
        TopLeftWell,
        /// <summary>The transmission.</summary>
        Transmission,
        /// <summary>The transmittance.</summary>
        Transmittance,
        /// <summary>The type.</summary>
        Type,
        /// <summary>The validation error.</summary>
        ValidationError,
        /// <summary>The wavelength.</summary>
        Wavelength,
        /// <summary>The emission wavelength.</summary>
        WavelengthEm,
        /// <summary>The second wavelength.</summary>
        Wavelength_B,
        /// <summary>The well.</summary>
        Well,
        /// <summary>The point inside the well.</summary>
        WellPoint,
        /// <summary>The sample of the well.</summary>
        WellSample,
        /// <summary>The Y intercept.</summary>
        YIntercept,
    }

    /// <summary>Calculation a result step performs.</summary>
    public enum CalculationType
    {
        /// <summary>Values passed on.</summary>
        PassThrough,
        /// <summary>A minus B.</summary>
        Subtraction,
        /// <summary>A divided by B.</summary>
        Division,
        /// <summary>A times B.</summary>
        Multiplication,
        /// <summary>Ratio of A and B.</summary>
        Ratio,
        /// <summary>Quality control of samples.</summary>
        SampleQC,
        /// <summary>Depends on the kinetic iterations.</summary>
        KineticDependentCalculation,
        /// <summary>Kinetic range.</summary>
        KineticRange,
        /// <summary>Reduction above a limit.</summary>
        KineticReductionAbove,
        /// <summary>Reduction below a limit.</summary>
        KineticReductionBelow,
        /// <summary>Reduction to a single reading.</summary>
        KineticReductionSingle,
        /// <summary>Reduction where the slope is zero.</summary>
        KineticReductionSlopeZero,
        /// <summary>Reduction over a window of readings.</summary>
        KineticReductionWindow,
        /// <summary>Range by minimum and maximum.</summary>
        Range1ByMinMax,
        /// <summary>Baseline correction.</summary>
        BaselineCorrect,
        /// <summary>Slope from the maximum.</summary>
        SlopeFromMax,
        /// <summary>Slope to and from the maximum.</summary>
        SlopeToFromMax,
        /// <summary>Slope to the maximum.</summary>
        SlopeToMax,
        /// <summary>Time to the maximum.</summary>
        TimeToMax,
        /// <summary>Time to the minimum.</summary>
        TimeToMin,
        /// <summary>Maximum and minimum.</summary>
        MAXMIN,
        /// <summary>Minimum and maximum.</summary>
        MINMAX,
        /// <summary>Peak search.</summary>
        PEAKSEARCH,
        /// <summary>Ratio against time.</summary>
        RATIOvsTIME,
        /// <summary>Ratio against wavelength.</summary>
        RATIOvsWAVELENGTH,
        /// <summary>Maximum absorbance below a limit.</summary>
        MaximumAbsorbanceBelow,
        /// <summary>Maximum at a single wavelength.</summary>
        MaximumSingleWaveLength,
        /// <summary>Concentration at a wavelength.</summary>
        ConcentrationAtWavelength,
        /// <summary>Intensity at a wavelength.</summary>
        IntensityAtWavelength,
        /// <summary>Excitation and emission wavelengths.</summary>
        ExcitationEmissionWavelength,
        /// <summary>Whole wavelength scan.</summary>
        WavelengthScanResult,
    }

    /// <summary>Curve fit models.</summary>
    public enum CurveFitTypes
    {
        /// <summary>Straight line.</summary>
        Linear,
        /// <summary>Four parameter logistic.</summary>
        FourPLogistic,
        /// <summary>Five parameter logistic.</summary>
        FivePLogistic,
        /// <summary>Exponential.</summary>
        EXPONENTIAL,
        /// <summary>Michaelis-Menten.</summary>
        MICHAELIS,
    }

    /// <summary>Axis scale of curve graphs and transformations.</summary>
    public enum ScaleType
    {
        /// <summary>Linear scale.</summary>
        Linear,
        /// <summary>Base 10 logarithmic scale.</summary>
        Logarithmic,
        /// <summary>Plain number, no transformation.</summary>
        Number,
        /// <summary>Same as <see cref="Logarithmic"/>.</summary>
        Log = Logarithmic,
        /// <summary>Same as <see cref="Logarithmic"/>.</summary>
        LOGARITHMIC = Logarithmic,
    }

    /// <summary>Dispenser tip positions.</summary>
    public enum DispenserTipPosition
    {
        /// <summary>Tip position F1.</summary>
        F1,
        /// <summary>Tip position L1.</summary>
        L1,
        /// <summary>Tip position L2.</summary>
        L2,
    }

    /// <summary>Dynamic range of fluorometric measurements.</summary>
    public enum DynamicRangeType
    {
        /// <summary>Chosen automatically.</summary>
        Automatic,
        /// <summary>High range.</summary>
        High,
        /// <summary>Medium high range.</summary>
        MediumHigh,
        /// <summary>Medium low range.</summary>
        MediumLow,
        /// <summary>Low range.</summary>
        Low,
    }

    /// <summary>Dynamic range of luminometric and TRF measurements.</summary>
    public enum LuminometricDynamicRangeType
    {
        /// <summary>Chosen automatically.</summary>
        Automatic,
        /// <summary>High range.</summary>
        High,
        /// <summary>Medium range.</summary>
        Medium,
        /// <summary>Low range.</summary>
        Low,
    }

    /// <summary>Chart kinds of a graph step.</summary>
    public enum GraphCalculationType
    {
        /// <summary>Line chart.</summary>
        Line,
        /// <summary>Bar chart.</summary>
        Bar,
    }

    /// <summary>Comparisons of a QC rule.</summary>
    public enum QCComparison
    {
        /// <summary>Less than the limit.</summary>
        LessThan,
        /// <summary>Greater than the limit.</summary>
        GreaterThan,
        /// <summary>Greater than or equal to the limit.</summary>
        GreaterOrEqual,
        /// <summary>Between the limits.</summary>
        Between,
        /// <summary>Not between the limits.</summary>
        NotBetween,
        /// <summary>In between the limits.</summary>
        Inbetween,
        /// <summary>Not in between the limits.</summary>
        NotInbetween,
        /// <summary>Below the lower or above the upper limit.</summary>
        LessOrGreaterThan,
        /// <summary>A percentage of the range.</summary>
        PercentOfRange,
        /// <summary>SDs of the range.</summary>
        SdOfRange,
    }

    /// <summary>Subjects a QC rule tests.</summary>
    public enum QCSubject
    {
        /// <summary>A sample.</summary>
        Sample,
        /// <summary>An absolute value.</summary>
        Absolute,
        /// <summary>The absolute deviation.</summary>
        AbsoluteDeviation,
        /// <summary>An absolute value with its SD.</summary>
        AbsoluteWithSD,
        /// <summary>The background ratio.</summary>
        BackgroundRatio,
        /// <summary>The background with a cutoff.</summary>
        BackgroundWithCutOff,
        /// <summary>The background with RC.</summary>
        BackgroundWithRC,
        /// <summary>The CV.</summary>
        CV,
        /// <summary>The CV in percent.</summary>
        CVPercent,
        /// <summary>The cutoff index.</summary>
        CutOffIndex,
        /// <summary>The cutoff signal.</summary>
        CutOffSignal,
        /// <summary>The cutoff times a factor.</summary>
        CutOffxFactor,
        /// <summary>The maximum deviation.</summary>
        MaxDeviation,
        /// <summary>The order of the items.</summary>
        MonotoneOrder,
        /// <summary>Neutralization.</summary>
        Neutralize,
        /// <summary>The optical density.</summary>
        OD,
        /// <summary>A center plus or minus a deviation.</summary>
        PlusMinus,
        /// <summary>The positive control.</summary>
        PositiveControl,
        /// <summary>The range.</summary>
        Range,
        /// <summary>The ratio between ordered items.</summary>
        RatioBetweenOrders,
        /// <summary>The SD.</summary>
        SD,
        /// <summary>The strictly standardized mean difference.</summary>
        SSmd,
        /// <summary>The CV of the signal.</summary>
        SignalCV,
        /// <summary>The signal to background ratio.</summary>
        SignalToBackground,
        /// <summary>The standard deviation.</summary>
        StdDev,
        /// <summary>A user expression.</summary>
        User,
        /// <summary>The X factor.</summary>
        XFactor,
    }

    /// <summary>Kinds of result data, combined as flags.</summary>
    [Flags]
    public enum ResultDataType
    {
        /// <summary>No data.</summary>
        None = 0,
        /// <summary>Result data.</summary>
        Result = 1,
        /// <summary>Raw measurements.</summary>
        RawMeasurements = 2,
        /// <summary>Calculated data.</summary>
        Calculated = 4,
        /// <summary>Aggregated data.</summary>
        Aggregated = 8,
        /// <summary>Data per plate.</summary>
        Plate = 16,
        /// <summary>Integral statistics.</summary>
        IntegralStatistic = 32,
    }

    /// <summary>How a shake step ends.</summary>
    public enum ShakeEndType
    {
        /// <summary>Shaking stops.</summary>
        ShakingOff,
        /// <summary>Shaking goes on.</summary>
        ShakingOn,
    }

    /// <summary>Shake speed settings.</summary>
    public enum ShakeSpeed
    {
        /// <summary>No shaking.</summary>
        Off,
        /// <summary>Slow.</summary>
        Slow,
        /// <summary>Medium.</summary>
        Medium,
        /// <summary>Fast.</summary>
        Fast,
    }

    /// <summary>Shake modes.</summary>
    public enum ShakeType
    {
        /// <summary>Shakes in the background.</summary>
        ShakeInBackground,
        /// <summary>Shakes on and off.</summary>
        ShakeInIntervals,
        /// <summary>Shakes while measuring.</summary>
        ShakeAndMeasure,
    }

    /// <summary>Shake force.</summary>
    public enum ShakingForce
    {
        /// <summary>No force.</summary>
        None,
        /// <summary>Low force.</summary>
        Low,
        /// <summary>Medium force.</summary>
        Medium,
        /// <summary>High force.</summary>
        High,
    }

    /// <summary>Excitation or emission side of a wavelength.</summary>
    public enum WavelengthType
    {
        /// <summary>Excitation.</summary>
        Excitation,
        /// <summary>Emission.</summary>
        Emission,
    }

    /// <summary>Optics of fluorometric and TRF readings.</summary>
    public enum ReadingType
    {
        /// <summary>Read from the top.</summary>
        Top,
        /// <summary>Read from the bottom.</summary>
        Bottom,
        /// <summary>Fluorometric optics.</summary>
        Fluorometry,
        /// <summary>Photon counting optics.</summary>
        Photon,
    }

    /// <summary>Beam size of fluorometric filter measurements.</summary>
    public enum BeamType
    {
        /// <summary>Normal beam.</summary>
        Normal,
        /// <summary>Small beam.</summary>
        Small,
    }

    /// <summary>Excitation bandwidth of monochromator measurements.</summary>
    public enum BandwidthSelection
    {
        /// <summary>Normal bandwidth.</summary>
        Normal,
        /// <summary>Narrow bandwidth.</summary>
        Narrow,
        /// <summary>Wide bandwidth.</summary>
        Wide,
    }

    /// <summary>Precision measurement modes an instrument offers.</summary>
    public enum PrecisionMeasurementModeType
    {
        /// <summary>No precision mode.</summary>
        None,
        /// <summary>Normal precision mode.</summary>
        Normal,
        /// <summary>Slow precision mode.</summary>
        Slow,
    }

    /// <summary>Rows of a curve fit result.</summary>
    public enum CurveFitRowType
    {
        /// <summary>A replicate of a standard.</summary>
        Raw,
        /// <summary>A replicate of a sample read from the curve.</summary>
        Reps,
        /// <summary>The average of a sample's replicates.</summary>
        Average,
        /// <summary>Same as <see cref="Reps"/>.</summary>
        Target = Reps,
    }

    /// <summary>Result fields a formula variable can read.</summary>
    public enum ResultField
    {
        /// <summary>Not known.</summary>
        Unknown,
        /// <summary>No field.</summary>
        NoField,
        /// <summary>The value.</summary>
        Value,
        /// <summary>The average.</summary>
        Average,
        /// <summary>The standard deviation.</summary>
        SD,
        /// <summary>The coefficient of variation.</summary>
        CV,
        /// <summary>The concentration.</summary>
        Concentration,
    }

    /// <summary>How a kinetic change limit is given.</summary>
    public enum KineticChangeType
    {
        /// <summary>An absolute change.</summary>
        Absolute,
        /// <summary>A change in percent.</summary>
        Percent,
    }

    /// <summary>Time unit of kinetic rates.</summary>
    public enum KineticRateUnit
    {
        /// <summary>Per millisecond.</summary>
        PerMilliSecond,
        /// <summary>Per second.</summary>
        PerSecond,
        /// <summary>Per minute.</summary>
        PerMinute,
    }

    /// <summary>Instrument modules that hold filters.</summary>
    public enum InstrumentModuleType
    {
        /// <summary>The reader.</summary>
        Reader,
        /// <summary>The read head.</summary>
        ReadHead,
        /// <summary>The excitation and emission filter reader.</summary>
        ExFEmFReader,
        /// <summary>The TRF filter module.</summary>
        TrfFilter,
    }

    /// <summary>Filter containers of an instrument module.</summary>
    public enum FilterContainerType
    {
        /// <summary>The filters.</summary>
        Filter,
        /// <summary>The excitation filters.</summary>
        Excitation,
        /// <summary>The emission filters.</summary>
        Emission,
    }

    /// <summary>Technology format of result wavelengths.</summary>
    public enum WavelengthFormat
    {
        /// <summary>No wavelengths.</summary>
        None,
        /// <summary>Photometric.</summary>
        Photometric,
        /// <summary>Fluorescence.</summary>
        Fluorescence,
        /// <summary>Time resolved fluorescence.</summary>
        TimeResolvedFluorescence,
        /// <summary>Luminescence.</summary>
        Luminescence,
        /// <summary>Alpha technology.</summary>
        Alpha,
    }

    /// <summary>Kind of value a kinetic reduction row holds.</summary>
    public enum ResultValueTypes
    {
        /// <summary>A value.</summary>
        Value,
        /// <summary>A slope.</summary>
        Slope,
        /// <summary>An intercept.</summary>
        Intercept,
    }
}
