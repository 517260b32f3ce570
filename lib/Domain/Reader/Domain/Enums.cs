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
        Value, MeasValue, MeasurementValue, Abs, Absolute, Absorbance, Administration, Average, Barcode, BlankSubtracted, BlankedAbs,
        CV, Cv, CoefficientOfVariation, CalcConcentration, CalculationIteration, Category, ClassificationCategory, Concentration,
        Coordinate, CorrectedAbs, CorrectedAbsorbance, CustomCol, CycleDateTime, Dilution, DilutionFactor, Double, Emission,
        EntireSample, Excitation, Exitation, FittedConcentration, FlashFrequencies, Group, HigherLimit, Intercept, Iteration, Iti,
        KineticRate, KineticReading, KineticResults, KineticTime, Kinetics, MeasurementBackgroundValue, MeasurementTime,
        MergedTransmittance, Message, OPCount, Offset, Percent, Plate, PlateCases, QCResult, QCRule, R2, Rate, Reading, Replicas,
        ResultIndex, RmaxRate, Rsd, Rule, SD, StandardDeviation, SDQCRule, Sample, SampleType, SampleVolume, Samplegroup,
        SerialNumber, Slope, SlopeRate, Slopes, StandardConcentration, Time, TopLeftWell, Transmission, Transmittance, Type,
        ValidationError, Wavelength, WavelengthEm, Wavelength_B, Well, WellPoint, WellSample, YIntercept,
    }

    /// <summary>Calculation a result step performs.</summary>
    public enum CalculationType
    {
        PassThrough, Subtraction, Division, Multiplication, Ratio, SampleQC,
        KineticDependentCalculation, KineticRange, KineticReductionAbove, KineticReductionBelow, KineticReductionSingle,
        KineticReductionSlopeZero, KineticReductionWindow, Range1ByMinMax, BaselineCorrect, SlopeFromMax, SlopeToFromMax, SlopeToMax,
        TimeToMax, TimeToMin, MAXMIN, MINMAX, PEAKSEARCH, RATIOvsTIME, RATIOvsWAVELENGTH, MaximumAbsorbanceBelow,
        MaximumSingleWaveLength, ConcentrationAtWavelength, IntensityAtWavelength, ExcitationEmissionWavelength, WavelengthScanResult,
    }

    /// <summary>Curve fit models.</summary>
    public enum CurveFitTypes
    {
        Linear, FourPLogistic, FivePLogistic, EXPONENTIAL, MICHAELIS,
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
        F1, L1, L2,
    }

    /// <summary>Dynamic range of fluorometric measurements.</summary>
    public enum DynamicRangeType
    {
        Automatic, High, MediumHigh, MediumLow, Low,
    }

    /// <summary>Dynamic range of luminometric and TRF measurements.</summary>
    public enum LuminometricDynamicRangeType
    {
        Automatic, High, Medium, Low,
    }

    /// <summary>Chart kinds of a graph step.</summary>
    public enum GraphCalculationType
    {
        Line, Bar,
    }

    /// <summary>Comparisons of a QC rule.</summary>
    public enum QCComparison
    {
        LessThan, GreaterThan, GreaterOrEqual, Between, NotBetween, Inbetween, NotInbetween, LessOrGreaterThan, PercentOfRange, SdOfRange,
    }

    /// <summary>Subjects a QC rule tests.</summary>
    public enum QCSubject
    {
        Sample, Absolute, AbsoluteDeviation, AbsoluteWithSD, BackgroundRatio, BackgroundWithCutOff, BackgroundWithRC, CV, CVPercent,
        CutOffIndex, CutOffSignal, CutOffxFactor, MaxDeviation, MonotoneOrder, Neutralize, OD, PlusMinus, PositiveControl, Range,
        RatioBetweenOrders, SD, SSmd, SignalCV, SignalToBackground, StdDev, User, XFactor,
    }

    /// <summary>Kinds of result data, combined as flags.</summary>
    [Flags]
    public enum ResultDataType
    {
        None = 0, Result = 1, RawMeasurements = 2, Calculated = 4, Aggregated = 8, Plate = 16, IntegralStatistic = 32,
    }

    /// <summary>How a shake step ends.</summary>
    public enum ShakeEndType
    {
        ShakingOff, ShakingOn,
    }

    /// <summary>Shake speed settings.</summary>
    public enum ShakeSpeed
    {
        Off, Slow, Medium, Fast,
    }

    /// <summary>Shake modes.</summary>
    public enum ShakeType
    {
        ShakeInBackground, ShakeInIntervals, ShakeAndMeasure,
    }

    /// <summary>Shake force.</summary>
    public enum ShakingForce
    {
        None, Low, Medium, High,
    }

    /// <summary>Excitation or emission side of a wavelength.</summary>
    public enum WavelengthType
    {
        Excitation, Emission,
    }

    /// <summary>Optics of fluorometric and TRF readings.</summary>
    public enum ReadingType
    {
        Top, Bottom, Fluorometry, Photon,
    }

    /// <summary>Beam size of fluorometric filter measurements.</summary>
    public enum BeamType
    {
        Normal, Small,
    }

    /// <summary>Excitation bandwidth of monochromator measurements.</summary>
    public enum BandwidthSelection
    {
        Normal, Narrow, Wide,
    }

    /// <summary>Precision measurement modes an instrument offers.</summary>
    public enum PrecisionMeasurementModeType
    {
        None, Normal, Slow,
    }

    /// <summary>Rows of a curve fit result.</summary>
    public enum CurveFitRowType
    {
        Raw, Reps, Average, Target,
    }

    /// <summary>Result fields a formula variable can read.</summary>
    public enum ResultField
    {
        Unknown, NoField, Value, Average, SD, CV, Concentration,
    }

    /// <summary>How a kinetic change limit is given.</summary>
    public enum KineticChangeType
    {
        Absolute, Percent,
    }

    /// <summary>Time unit of kinetic rates.</summary>
    public enum KineticRateUnit
    {
        PerMilliSecond, PerSecond, PerMinute,
    }

    /// <summary>Instrument modules that hold filters.</summary>
    public enum InstrumentModuleType
    {
        Reader, ReadHead, ExFEmFReader, TrfFilter,
    }

    /// <summary>Filter containers of an instrument module.</summary>
    public enum FilterContainerType
    {
        Filter, Excitation, Emission,
    }


    /// <summary>Technology format of result wavelengths.</summary>
    public enum WavelengthFormat
    {
        None, Photometric, Fluorescence, TimeResolvedFluorescence, Luminescence, Alpha,
    }

    /// <summary>Kind of value a kinetic reduction row holds.</summary>
    public enum ResultValueTypes
    {
        Value, Slope, Intercept,
    }
}
