namespace Brimerel.MIP.UI.SessionModule.ViewModels.Summary
{
    /// <summary>
    /// The kind of data a report section exports; it decides which export choices (list or plate,
    /// with or without times, rows or columns) the section offers.
    /// </summary>
    public enum ReportSummaryType
    {
        /// <summary>Results at one wavelength; the default, with no extra choices.</summary>
        Singlewavelength,

        /// <summary>Results at several wavelengths.</summary>
        Multiwavelength,

        /// <summary>Spectrum scan results.</summary>
        Spectral,

        /// <summary>Kinetic results.</summary>
        Kinetic,

        /// <summary>Multipoint (area scan) results.</summary>
        Multipoint,

        /// <summary>A histogram.</summary>
        Histogram,

        /// <summary>The plate layout.</summary>
        PlateLayout,

        /// <summary>Values laid out as the plate.</summary>
        PlateMap,

        /// <summary>Values in a plate table.</summary>
        PlateTable,

        /// <summary>Values per sample.</summary>
        SampleTable,

        /// <summary>Values per measurement.</summary>
        MeasurementTable,

        /// <summary>Event flags of the run.</summary>
        EventFlag,

        /// <summary>Transfer fluorescence results; their with-times choice is exported inverted.</summary>
        TransferFluorescence,
    }
}
