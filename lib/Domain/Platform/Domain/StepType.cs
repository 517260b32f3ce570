using System.Linq;
using System.Xml.Serialization;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The kind of a protocol or result step. Several parts of the program name one kind
    /// differently (the ribbons, the step trees, the name provider, the result grids); those
    /// names are declared equal to the ribbon's name, so every caller reaches the same kind.
    /// </summary>
    public enum StepType
    {
        #region Kinds

        /// <summary>No known kind.</summary>
        Unknown,
        /// <summary>The protocol root.</summary>
        Root,
        /// <summary>Absorbance endpoint measurement (filters).</summary>
        AbsorbanceEndpointMeasurement,
        /// <summary>Absorbance multi-wavelength measurement.</summary>
        MeasurementPhotometricMultiWavelength,
        /// <summary>Absorbance spectrum measurement.</summary>
        AbsorbanceSpectrum,
        /// <summary>Pathlength correction (dual absorbance) measurement.</summary>
        MeasurementPLC,
        /// <summary>Fluorescence endpoint measurement (multiple wavelengths).</summary>
        FluorescenceEndpointMeasurement,
        /// <summary>Fluorescence measurement with filter pairs.</summary>
        FluorescenceCalibrationMeasurement,
        /// <summary>Fluorescence spectrum measurement.</summary>
        FluorescenceSpectrum,
        /// <summary>Luminescence endpoint measurement.</summary>
        LuminescenceEndpointMeasurement,
        /// <summary>Luminescence spectrum measurement.</summary>
        LuminescenceSpectrum,
        /// <summary>Time-resolved fluorescence endpoint measurement (multiple wavelengths).</summary>
        TResolvedFluorescenceEndpointMeasurement,
        /// <summary>Time-resolved fluorescence measurement with filters.</summary>
        TResolvedFluorescenceEndpointMeasurementWithReference,
        /// <summary>Time-resolved fluorescence spectrum measurement.</summary>
        TResolvedFluorescenceSpectrum,
        /// <summary>Alpha technology measurement.</summary>
        AlphaEndpointMeasurement,
        /// <summary>Kinetic loop.</summary>
        KineticLoop,
        /// <summary>Well loop (execution block).</summary>
        WellLoop,
        /// <summary>Area selection.</summary>
        AreaSelection,
        /// <summary>Shake.</summary>
        ShakingControlDevice,
        /// <summary>Pause.</summary>
        PauseControlDevice,
        /// <summary>Dispense.</summary>
        DispensePump,
        /// <summary>Plate out.</summary>
        LoadPlateOut,
        /// <summary>Plate in.</summary>
        LoadPlateIn,
        /// <summary>Blank subtraction.</summary>
        ResultBlankSubtract,
        /// <summary>Average, SD and CV.</summary>
        ResultStatistics,
        /// <summary>Basic calculation.</summary>
        ResultCalculation,
        /// <summary>Dilution correction.</summary>
        ResultDilutionFactor,
        /// <summary>Normalization against reference wells.</summary>
        ResultReferenceWell,
        /// <summary>Pathlength correction.</summary>
        ResultPathLengthCorrection,
        /// <summary>Standard curve fit.</summary>
        ResultStandardCurve,
        /// <summary>Dose response.</summary>
        ResultDoseResponse,
        /// <summary>Kinetic reduction.</summary>
        ResultKinetics,
        /// <summary>Spectral reduction.</summary>
        ResultSpectral,
        /// <summary>Multipoint reduction.</summary>
        ResultMultipoint,
        /// <summary>Quality control.</summary>
        ResultQualityControl,
        /// <summary>Qualitative classification.</summary>
        ResultQualitative,
        /// <summary>Custom formula.</summary>
        ResultUserDefinedEquation,
        /// <summary>Merge data.</summary>
        ResultMerge,
        /// <summary>Graph.</summary>
        ResultGraph,
        /// <summary>Dispense with measurement.</summary>
        DispenseMeasurement,
        /// <summary>Fluorometric endpoint, generic.</summary>
        EndpointGenericFluorometric,
        /// <summary>Photometric endpoint, generic.</summary>
        EndpointGenericPhotometric,
        /// <summary>Absorbance measurement of one instrument family.</summary>
        AbsorbanceInfiniteF200,
        /// <summary>Luminescence scanning.</summary>
        LuminescenceScanning,
        /// <summary>Luminescence through a filter.</summary>
        LuminescenceViaFilter,
        /// <summary>Luminescence with dispensing.</summary>
        LuminoDispense,
        /// <summary>Multi-label luminescence.</summary>
        MultiLuminescenceMeasurement,
        /// <summary>Luminescence fast measurement.</summary>
        LumimetricFastMeasurement,
        /// <summary>Imaging.</summary>
        ImagingMeasurement,
        /// <summary>Generic measurement.</summary>
        Measurement,
        /// <summary>Absorbance calculated.</summary>
        CalcAbsorbance,
        /// <summary>Absorbance factor calculated.</summary>
        CalcAbsFactor,
        /// <summary>Transmittance.</summary>
        Transmittance,
        /// <summary>Time-resolved wash.</summary>
        TRFWash,
        /// <summary>Validation.</summary>
        Validation,
        /// <summary>Placeholder step.</summary>
        Dummy,
        /// <summary>Kinetic cycle loop.</summary>
        KineticCycleLoop,
        /// <summary>Loop.</summary>
        Loop,
        /// <summary>Incubation.</summary>
        Incubation,
        /// <summary>Aspirate.</summary>
        AspirateStep,
        /// <summary>On-board dispense.</summary>
        OnBoardDispense,
        /// <summary>Execution step.</summary>
        ExecutionStep,
        /// <summary>Cell counter.</summary>
        CytoMate,
        /// <summary>Convert content.</summary>
        ConvertContent,
        /// <summary>Kinetic subtraction.</summary>
        KineticSubtraction,
        /// <summary>Parallel line analysis.</summary>
        ParallelLineAnalysis,
        /// <summary>Pathlength correction with K-factor.</summary>
        PLCK,
        /// <summary>Automatic save.</summary>
        AutomaticSave,
        /// <summary>G-factor correction.</summary>
        GCorrection,
        /// <summary>Anisotropy.</summary>
        Anisotropy,
        /// <summary>Spectral modification.</summary>
        SpectralModificationStep,
        /// <summary>Threshold.</summary>
        Threshold,
        /// <summary>Scaling.</summary>
        Scaling,
        /// <summary>Transformation.</summary>
        Transformation,
        /// <summary>Ratio.</summary>
        Ratio,
        /// <summary>Replicate average.</summary>
        ReplicateAverage,
        /// <summary>Bio assay analysis.</summary>
        BioAssayAnalysis,
        /// <summary>Qualitative analysis.</summary>
        QualitativeAnalysis,
        /// <summary>Quantitative analysis.</summary>
        QuantitativeAnalysis,
        /// <summary>Effective dose 50.</summary>
        Ed50,
        /// <summary>PPC calculation.</summary>
        PpcCalculation,
        /// <summary>Standard addition.</summary>
        StandardAddition,
        /// <summary>Blank.</summary>
        Blank,
        /// <summary>Absorbance ratio.</summary>
        AbsorbanceRatio,
        /// <summary>Inhibition.</summary>
        InhibitionCalc,
        /// <summary>Quantitative calibration.</summary>
        QuantitativeCalibration,
        /// <summary>Calibration fit curve.</summary>
        CalibrationFitCurve,
        /// <summary>Linear regression.</summary>
        LinearRegression,
        /// <summary>Classification calibration curve.</summary>
        ClassificationCalibrationCurve,
        /// <summary>Transmission ratio.</summary>
        TransmissionRatio,
        /// <summary>Data reduction copy.</summary>
        DataReductionCopy,
        /// <summary>Linear mixed regression.</summary>
        LinearMixedRegression,
        /// <summary>Spectrum scan.</summary>
        SpectrumScan,
        /// <summary>Emission wavelength.</summary>
        WavelengthEmission,
        /// <summary>Kinetic padding.</summary>
        PaddingKinetic,
        /// <summary>Multi-label padding.</summary>
        PaddingMultiLabel,
        /// <summary>Flashing light.</summary>
        FlashingLight,
        /// <summary>Basic calculation result.</summary>
        BasicCalculationResult,
        /// <summary>Calculation.</summary>
        Calculation,
        /// <summary>Calculation step.</summary>
        CalculationStep,
        /// <summary>Result.</summary>
        Result,
        /// <summary>Report.</summary>
        Report,
        /// <summary>Export.</summary>
        Export,
        /// <summary>Cut-off.</summary>
        CutOff,
        /// <summary>Comparison.</summary>
        Comparison,
        /// <summary>Signal filter.</summary>
        SignalFilter,
        /// <summary>Signal filter result.</summary>
        SignalFilterResult,

        #endregion

        #region Second names of the kinds above

        /// <summary>Tree name of <see cref="AbsorbanceEndpointMeasurement"/>.</summary>
        [XmlIgnore] MeasurementPhotometric = AbsorbanceEndpointMeasurement,
        /// <summary>Name provider's name of <see cref="AbsorbanceEndpointMeasurement"/>.</summary>
        [XmlIgnore] Photometric = AbsorbanceEndpointMeasurement,
        /// <summary>Result tree name of <see cref="AbsorbanceEndpointMeasurement"/>.</summary>
        [XmlIgnore] PhotometricFilterMeasurement = AbsorbanceEndpointMeasurement,
        /// <summary>Measurement-type name of <see cref="AbsorbanceEndpointMeasurement"/>.</summary>
        [XmlIgnore] Photometry = AbsorbanceEndpointMeasurement,
        /// <summary>Validation name of <see cref="MeasurementPhotometricMultiWavelength"/>.</summary>
        [XmlIgnore] PhotometricMultiWavelength = MeasurementPhotometricMultiWavelength,
        /// <summary>Result tree name of <see cref="MeasurementPhotometricMultiWavelength"/>.</summary>
        [XmlIgnore] PhotometricMultiWavelengthMeasurement = MeasurementPhotometricMultiWavelength,
        /// <summary>Measurement-type name of <see cref="MeasurementPhotometricMultiWavelength"/>.</summary>
        [XmlIgnore] Spectrophotometry = MeasurementPhotometricMultiWavelength,
        /// <summary>Cuvette ribbon name of <see cref="AbsorbanceSpectrum"/>.</summary>
        [XmlIgnore] AbsorbanceSpectrumCuvetteMeasurement = AbsorbanceSpectrum,
        /// <summary>Tree name of <see cref="AbsorbanceSpectrum"/>.</summary>
        [XmlIgnore] MeasurementPhotometricSpectrum = AbsorbanceSpectrum,
        /// <summary>Name provider's name of <see cref="AbsorbanceSpectrum"/>.</summary>
        [XmlIgnore] PhotometricSpectrum = AbsorbanceSpectrum,
        /// <summary>Result tree name of <see cref="AbsorbanceSpectrum"/>.</summary>
        [XmlIgnore] PhotometricSpectrumMeasurement = AbsorbanceSpectrum,
        /// <summary>Measurement-type name of <see cref="AbsorbanceSpectrum"/>.</summary>
        [XmlIgnore] SpectrophotometrySpectrum = AbsorbanceSpectrum,
        /// <summary>Wavelength-scanning editor's name of <see cref="AbsorbanceSpectrum"/>: the scan runs over the excitation side.</summary>
        [XmlIgnore] ExcitationWavelengthScanningMeasurement = AbsorbanceSpectrum,
        /// <summary>Name provider's name of <see cref="MeasurementPLC"/>.</summary>
        [XmlIgnore] PLC = MeasurementPLC,
        /// <summary>Result tree name of <see cref="MeasurementPLC"/>.</summary>
        [XmlIgnore] AbsorbanceDualMeasurement = MeasurementPLC,
        /// <summary>Tree name of <see cref="FluorescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] MeasurementFluorometric = FluorescenceEndpointMeasurement,
        /// <summary>Validation name of <see cref="FluorescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] Fluorometric = FluorescenceEndpointMeasurement,
        /// <summary>Result tree name of <see cref="FluorescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] FluorometricMeasurement = FluorescenceEndpointMeasurement,
        /// <summary>Measurement-type name of <see cref="FluorescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] Fluorometry = FluorescenceEndpointMeasurement,
        /// <summary>Tree name of <see cref="FluorescenceCalibrationMeasurement"/>.</summary>
        [XmlIgnore] MeasurementFluorometricFilter = FluorescenceCalibrationMeasurement,
        /// <summary>Name provider's name of <see cref="FluorescenceCalibrationMeasurement"/>.</summary>
        [XmlIgnore] EndpointFluorometric = FluorescenceCalibrationMeasurement,
        /// <summary>Result tree name of <see cref="FluorescenceCalibrationMeasurement"/>.</summary>
        [XmlIgnore] FluorometricFastMeasurement = FluorescenceCalibrationMeasurement,
        /// <summary>Tree name of <see cref="FluorescenceSpectrum"/>.</summary>
        [XmlIgnore] MeasurementFluorometricSpectrum = FluorescenceSpectrum,
        /// <summary>Result tree name of <see cref="FluorescenceSpectrum"/>.</summary>
        [XmlIgnore] FluorometricSpectrumMeasurement = FluorescenceSpectrum,
        /// <summary>Measurement-type name of <see cref="FluorescenceSpectrum"/>.</summary>
        [XmlIgnore] FluorometrySpectrum = FluorescenceSpectrum,
        /// <summary>Tree name of <see cref="LuminescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] MeasurementLuminometric = LuminescenceEndpointMeasurement,
        /// <summary>Name provider's name of <see cref="LuminescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] Luminometric = LuminescenceEndpointMeasurement,
        /// <summary>Result tree name of <see cref="LuminescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] LumimetricMeasurement = LuminescenceEndpointMeasurement,
        /// <summary>Measurement-type name of <see cref="LuminescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] Luminometry = LuminescenceEndpointMeasurement,
        /// <summary>Summary name of <see cref="LuminescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] Luminescence = LuminescenceEndpointMeasurement,
        /// <summary>Tree name of <see cref="LuminescenceSpectrum"/>.</summary>
        [XmlIgnore] MeasurementLuminometricSpectrum = LuminescenceSpectrum,
        /// <summary>Name provider's name of <see cref="LuminescenceSpectrum"/>.</summary>
        [XmlIgnore] LuminometricSpectrum = LuminescenceSpectrum,
        /// <summary>Wavelength-scanning editor's name of <see cref="LuminescenceSpectrum"/>: the scan runs over the emission side.</summary>
        [XmlIgnore] EmissionWavelengthScanningMeasurement = LuminescenceSpectrum,
        /// <summary>Result tree name of <see cref="LuminescenceSpectrum"/>.</summary>
        [XmlIgnore] LumimetricSpectrumMeasurement = LuminescenceSpectrum,
        /// <summary>Measurement-type name of <see cref="LuminescenceSpectrum"/>.</summary>
        [XmlIgnore] LuminometrySpectrum = LuminescenceSpectrum,
        /// <summary>Tree name of <see cref="TResolvedFluorescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] MeasurementTRF = TResolvedFluorescenceEndpointMeasurement,
        /// <summary>Validation name of <see cref="TResolvedFluorescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] FluorometricTRF = TResolvedFluorescenceEndpointMeasurement,
        /// <summary>Name provider's name of <see cref="TResolvedFluorescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] EndpointTrf = TResolvedFluorescenceEndpointMeasurement,
        /// <summary>Result tree name of <see cref="TResolvedFluorescenceEndpointMeasurement"/>.</summary>
        [XmlIgnore] TimeResolvedFluorometricsMeasurement = TResolvedFluorescenceEndpointMeasurement,
        /// <summary>Tree name of <see cref="TResolvedFluorescenceEndpointMeasurementWithReference"/>.</summary>
        [XmlIgnore] MeasurementTRFFilter = TResolvedFluorescenceEndpointMeasurementWithReference,
        /// <summary>Name provider's name of <see cref="TResolvedFluorescenceEndpointMeasurementWithReference"/>.</summary>
        [XmlIgnore] EndpointGenericTRF = TResolvedFluorescenceEndpointMeasurementWithReference,
        /// <summary>Tree name of <see cref="TResolvedFluorescenceSpectrum"/>.</summary>
        [XmlIgnore] MeasurementTRFSpectrum = TResolvedFluorescenceSpectrum,
        /// <summary>Name provider's name of <see cref="TResolvedFluorescenceSpectrum"/>.</summary>
        [XmlIgnore] TrfSpectrum = TResolvedFluorescenceSpectrum,
        /// <summary>Tree name of <see cref="AlphaEndpointMeasurement"/>.</summary>
        [XmlIgnore] AlphaMeasurement = AlphaEndpointMeasurement,
        /// <summary>Result tree name of <see cref="AlphaEndpointMeasurement"/>.</summary>
        [XmlIgnore] GlowMeasurement = AlphaEndpointMeasurement,
        /// <summary>Tree name of <see cref="WellLoop"/>.</summary>
        [XmlIgnore] ExecutionBlock = WellLoop,
        /// <summary>Tree name of <see cref="AreaSelection"/>.</summary>
        [XmlIgnore] AreaDefinition = AreaSelection,
        /// <summary>Tree name of <see cref="ShakingControlDevice"/>.</summary>
        [XmlIgnore] Shake = ShakingControlDevice,
        /// <summary>Tree name of <see cref="PauseControlDevice"/>.</summary>
        [XmlIgnore] Pause = PauseControlDevice,
        /// <summary>Tree name of <see cref="DispensePump"/>.</summary>
        [XmlIgnore] Dispense = DispensePump,
        /// <summary>Tree name of <see cref="LoadPlateOut"/>.</summary>
        [XmlIgnore] PlateOut = LoadPlateOut,
        /// <summary>Name provider's name of <see cref="LoadPlateOut"/>.</summary>
        [XmlIgnore] CarrierOut = LoadPlateOut,
        /// <summary>Tree name of <see cref="LoadPlateIn"/>.</summary>
        [XmlIgnore] PlateIn = LoadPlateIn,
        /// <summary>Name provider's name of <see cref="LoadPlateIn"/>.</summary>
        [XmlIgnore] CarrierIn = LoadPlateIn,
        /// <summary>Result tree name of <see cref="ResultBlankSubtract"/>.</summary>
        [XmlIgnore] Blanking = ResultBlankSubtract,
        /// <summary>Name provider's name of <see cref="ResultBlankSubtract"/>.</summary>
        [XmlIgnore] BlankSubtraction = ResultBlankSubtract,
        /// <summary>Result tree name of <see cref="ResultStatistics"/>.</summary>
        [XmlIgnore] AverageSDCV = ResultStatistics,
        /// <summary>Result data name of <see cref="ResultStatistics"/>.</summary>
        [XmlIgnore] AvgSDCVCalc = ResultStatistics,
        /// <summary>Result tree name of <see cref="ResultCalculation"/>.</summary>
        [XmlIgnore] BasicCalculation = ResultCalculation,
        /// <summary>Result tree name of <see cref="ResultDilutionFactor"/>.</summary>
        [XmlIgnore] DilutionCorrection = ResultDilutionFactor,
        /// <summary>Result tree name of <see cref="ResultReferenceWell"/>.</summary>
        [XmlIgnore] Normalization = ResultReferenceWell,
        /// <summary>Result tree name of <see cref="ResultPathLengthCorrection"/>.</summary>
        [XmlIgnore] PathlengthCorrection = ResultPathLengthCorrection,
        /// <summary>Result data name of <see cref="ResultPathLengthCorrection"/>.</summary>
        [XmlIgnore] PathLengthCorrection = ResultPathLengthCorrection,
        /// <summary>Result tree name of <see cref="ResultStandardCurve"/>.</summary>
        [XmlIgnore] CurveFit = ResultStandardCurve,
        /// <summary>Name provider's name of <see cref="ResultStandardCurve"/>.</summary>
        [XmlIgnore] SingleReference = ResultStandardCurve,
        /// <summary>Curve fit name of <see cref="ResultStandardCurve"/>.</summary>
        [XmlIgnore] StandardCurve = ResultStandardCurve,
        /// <summary>Result tree name of <see cref="ResultDoseResponse"/>.</summary>
        [XmlIgnore] DoseResponse = ResultDoseResponse,
        /// <summary>Result tree name of <see cref="ResultKinetics"/>.</summary>
        [XmlIgnore] KineticReduction = ResultKinetics,
        /// <summary>Result tree name of <see cref="ResultSpectral"/>.</summary>
        [XmlIgnore] SpectralReduction = ResultSpectral,
        /// <summary>Result tree name of <see cref="ResultMultipoint"/>.</summary>
        [XmlIgnore] MultipointReduction = ResultMultipoint,
        /// <summary>Result tree name of <see cref="ResultQualityControl"/>.</summary>
        [XmlIgnore] QualityControl = ResultQualityControl,
        /// <summary>Result data name of <see cref="ResultQualityControl"/>.</summary>
        [XmlIgnore] Qc = ResultQualityControl,
        /// <summary>Result tree name of <see cref="ResultQualitative"/>.</summary>
        [XmlIgnore] ClassificationStep = ResultQualitative,
        /// <summary>Name provider's name of <see cref="ResultQualitative"/>.</summary>
        [XmlIgnore] Classification = ResultQualitative,
        /// <summary>Result tree name of <see cref="ResultUserDefinedEquation"/>.</summary>
        [XmlIgnore] CustomFormula = ResultUserDefinedEquation,
        /// <summary>Result tree name of <see cref="ResultMerge"/>.</summary>
        [XmlIgnore] MergeData = ResultMerge,
        /// <summary>Result tree name of <see cref="ResultGraph"/>.</summary>
        [XmlIgnore] GraphCurve = ResultGraph,
        /// <summary>Name provider's name of <see cref="ResultGraph"/>.</summary>
        [XmlIgnore] Graph = ResultGraph,

        #endregion
    }

    /// <summary>
    /// The measurement technology of a step. Second names are declared equal to the first.
    /// </summary>
    public enum MeasurementSuperTechnologyType
    {
        /// <summary>No measurement.</summary>
        None,
        /// <summary>Absorbance.</summary>
        Photometric,
        /// <summary>Fluorescence intensity.</summary>
        Fluorescence,
        /// <summary>Time-resolved fluorescence.</summary>
        TimeResolvedFluorescence,
        /// <summary>Luminescence.</summary>
        Luminescence,
        /// <summary>Alpha technology.</summary>
        Alpha,
        /// <summary>Second name of <see cref="Photometric"/>.</summary>
        [XmlIgnore] Absorbance = Photometric,
        /// <summary>Second name of <see cref="Photometric"/>.</summary>
        [XmlIgnore] Photometry = Photometric,
        /// <summary>Second name of <see cref="Fluorescence"/>.</summary>
        [XmlIgnore] FluorescenceIntensity = Fluorescence,
        /// <summary>Fluorescence instrument name of <see cref="Fluorescence"/>.</summary>
        [XmlIgnore] Luminoscan = Fluorescence,
        /// <summary>Second name of <see cref="TimeResolvedFluorescence"/>.</summary>
        [XmlIgnore] Timeresolved = TimeResolvedFluorescence,
        /// <summary>Luminescence instrument name of <see cref="Luminescence"/>.</summary>
        [XmlIgnore] Luminoskan = Luminescence,
        /// <summary>Second name of <see cref="Alpha"/>.</summary>
        [XmlIgnore] AlphaScreen = Alpha,
    }

    /// <summary>
    /// Classification of step types.
    /// </summary>
    public static class StepTypeExtensions
    {
        private static readonly StepType[] Photometric =
        {
            StepType.AbsorbanceEndpointMeasurement, StepType.MeasurementPhotometricMultiWavelength, StepType.AbsorbanceSpectrum,
            StepType.MeasurementPLC, StepType.EndpointGenericPhotometric, StepType.AbsorbanceInfiniteF200
        };

        private static readonly StepType[] Fluorometric =
        {
            StepType.FluorescenceEndpointMeasurement, StepType.FluorescenceCalibrationMeasurement, StepType.FluorescenceSpectrum,
            StepType.EndpointGenericFluorometric
        };

        private static readonly StepType[] TimeResolved =
        {
            StepType.TResolvedFluorescenceEndpointMeasurement, StepType.TResolvedFluorescenceEndpointMeasurementWithReference, StepType.TResolvedFluorescenceSpectrum
        };

        private static readonly StepType[] Luminometric =
        {
            StepType.LuminescenceEndpointMeasurement, StepType.LuminescenceSpectrum, StepType.LuminescenceScanning, StepType.LuminescenceViaFilter,
            StepType.LuminoDispense, StepType.MultiLuminescenceMeasurement, StepType.LumimetricFastMeasurement
        };

        /// <summary>Returns whether the type is an absorbance measurement.</summary>
        public static bool IsPhotometricStepType(this StepType type)
        {
            return Photometric.Contains(type);
        }

        /// <summary>Returns whether the type is a measurement of any technology.</summary>
        public static bool IsMeasurementStepType(this StepType type)
        {
            return type.GetTechnologyType() != MeasurementSuperTechnologyType.None || type == StepType.ImagingMeasurement || type == StepType.Measurement;
        }

        /// <summary>Returns the technology of a measurement type, or None.</summary>
        public static MeasurementSuperTechnologyType GetTechnologyType(this StepType type)
        {
            if (Photometric.Contains(type))
            {
                return MeasurementSuperTechnologyType.Photometric;
            }

            if (Fluorometric.Contains(type))
            {
                return MeasurementSuperTechnologyType.Fluorescence;
            }

            if (TimeResolved.Contains(type))
            {
                return MeasurementSuperTechnologyType.TimeResolvedFluorescence;
            }

            if (Luminometric.Contains(type))
            {
                return MeasurementSuperTechnologyType.Luminescence;
            }

            return type == StepType.AlphaEndpointMeasurement ? MeasurementSuperTechnologyType.Alpha : MeasurementSuperTechnologyType.None;
        }
    }
}
