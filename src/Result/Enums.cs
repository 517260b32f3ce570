namespace Brimerel.MIP.UI.SessionModule.Result
{
    /// <summary>
    /// Provides the grid view type.
    /// </summary>
    public enum ResultViewMode
    {
        LayoutView,
        GridView,
        CustomView
    }

    /// <summary>
    /// Provides the result data type.
    /// </summary>
    public enum MeasurementResultDataType
    {
        /// <summary>
        /// Unknown is 0, so a default value means the data type has not been set.
        /// </summary>
        Unknown = 0,
        Absorbance = 1,
        Fluorescence = 2,
        TRF = 3,
        Luminescence = 4,
        AlphaScreen = 5,
        Calculated = 6,
    }

    /// <summary>
    /// Provides a type of measurement.
    /// </summary>
    public enum MeasurementType
    {
        /// <summary>
        /// Unknown sits near the end, so a default value of this enum is Wavelength, not Unknown.
        /// </summary>
        Wavelength,
        Spectrum,
        KineticWavelength,
        KineticSpectrum,
        MultiPoint,
        Surface,
        Unknown,
        AvgSDCVCalc
    }

    /// <summary>
    /// Provides the well result type.
    /// </summary>
    public enum WellResultType
    {
        Stack,

        Graph,

        Other,

        /// <summary>
        /// Second name of <see cref="Stack"/> on plates: the plain stacked single results.
        /// </summary>
        Single = Stack,

        /// <summary>
        /// Second name of <see cref="Stack"/> on cuvettes: the plain stacked results.
        /// </summary>
        K = Stack
    }

    public enum ResultType
    {
        /// <summary>
        /// Unknown comes first here, so it is the default value.
        /// </summary>
        Unknown,
        SingleWavelength,
        MultiWavelength,
        KineticSingleWavelength,
        KineticMultiWavelength,
        MultipointSingleWavelength,
        MultipointMultiWavelength,
        Spectrum,
        KineticSpectrum,
        Calculated
    }

    /// <summary>
    /// Specifies which type of element is to be disabled
    /// </summary>
    public enum ResultDisableType
    {
        Row,
        Sample,
        Kinetic,
        Replicate,
        WaveLength,

        /// <summary>
        /// Second name of <see cref="Row"/> in the results grid: the selected rows.
        /// </summary>
        Well = Row,

        /// <summary>
        /// Second name of <see cref="Row"/> in the layout: the results of the selected wells.
        /// </summary>
        ResultData = Row
    }
}
