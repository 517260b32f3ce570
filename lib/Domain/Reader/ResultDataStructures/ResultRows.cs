namespace Brimerel.MIP.Reader.ResultDataStructures
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>A calculated value with its kind and unit.</summary>
    public class ResultValue
    {
        /// <summary>Gets or sets the value.</summary>
        public double Value { get; set; }

        /// <summary>Gets or sets what the value is.</summary>
        public ResultValueTypes ResultValueType { get; set; }

        /// <summary>Gets or sets the unit, if any.</summary>
        public string Unit { get; set; }
    }

    /// <summary>One row of calculated result data of a well (point, iteration and wavelength).</summary>
    public class ResultRow
    {
        /// <summary>Gets or sets the row identifier.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets the identifier of the measured result the row comes from.</summary>
        public Guid? ResultId { get; set; }

        /// <summary>Gets or sets the plate.</summary>
        public Plate Plate { get; set; }

        /// <summary>Gets or sets the well.</summary>
        public Well Well { get; set; }

        /// <summary>Gets or sets the sample.</summary>
        public Sample Sample { get; set; }

        /// <summary>Gets or sets the replicate.</summary>
        public Replicate Replicate { get; set; }

        /// <summary>Gets or sets the sample groups of the sample.</summary>
        public List<SampleGroup> SampleGroups { get; set; }

        /// <summary>Gets or sets the measurement point column inside the well.</summary>
        public int WellPointX { get; set; }

        /// <summary>Gets or sets the measurement point row inside the well.</summary>
        public int WellPointY { get; set; }

        /// <summary>Gets or sets the zero based kinetic iteration.</summary>
        public int Iteration { get; set; }

        /// <summary>Gets or sets the measurement time in milliseconds from the start (NaN if unknown).</summary>
        public double MeasurementTime { get; set; }

        /// <summary>Gets or sets the excitation wavelength.</summary>
        public int ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission wavelength.</summary>
        public int EmissionWavelength { get; set; }

        /// <summary>Gets or sets the value.</summary>
        public ResultValue Value { get; set; }

        /// <summary>Gets or sets the dilution factor applied.</summary>
        public double? DilutionFactor { get; set; }

        /// <summary>Gets or sets whether the user disabled the row.</summary>
        public bool Disabled { get; set; }

        /// <summary>Gets or sets whether the measurement saturated.</summary>
        public bool Saturated { get; set; }
    }

    /// <summary>Photometric row with the transmittance.</summary>
    public class PhotometricResultRow : ResultRow
    {
        /// <summary>Gets or sets the transmittance in percent.</summary>
        public double? Transmittance { get; set; }
    }

    /// <summary>Average, SD and CV of a replicate or sample.</summary>
    public class AverageRowSDCVResultRow : ResultRow
    {
        /// <summary>Gets or sets the average.</summary>
        public double AVG { get; set; }

        /// <summary>Gets or sets the standard deviation.</summary>
        public double SD { get; set; }

        /// <summary>Gets or sets the coefficient of variation in percent.</summary>
        public double CV { get; set; }
    }

    /// <summary>Kinetic reduction row, with the statistics of its replicates.</summary>
    public class KineticReductionResultRow : AverageRowSDCVResultRow
    {
    }

    /// <summary>Classification row.</summary>
    public class ClassificationResultRow : ResultRow
    {
        /// <summary>Gets or sets the category name.</summary>
        public string Category { get; set; }

        /// <summary>Gets or sets the category color (ARGB).</summary>
        public int Color { get; set; }
    }

    /// <summary>Pathlength correction row.</summary>
    public class PLCResultRow : ResultRow
    {
        /// <summary>Gets or sets the blanked absorbance.</summary>
        public double BlankedAbs { get; set; }

        /// <summary>Gets or sets the absorbance corrected to 1 cm.</summary>
        public double CorrectedAbs { get; set; }

        /// <summary>Gets or sets the concentration calculated from the corrected absorbance.</summary>
        public double? CalculatedConcentration { get; set; }
    }

    /// <summary>Quality control row: one rule evaluated for one subject.</summary>
    public class QualityControlResultRow : ResultRow
    {
        /// <summary>Gets or sets the rule text.</summary>
        public string Rule { get; set; }

        /// <summary>Gets or sets the index of the rule.</summary>
        public int RuleIndex { get; set; }

        /// <summary>Gets or sets the tag of the evaluated subject.</summary>
        public string Tag { get; set; }

        /// <summary>Gets or sets whether the rule passed.</summary>
        public bool Passed { get; set; }

        /// <summary>Gets or sets the text shown for the verdict.</summary>
        public string Text { get; set; }

        /// <summary>Gets or sets the color of the verdict (ARGB).</summary>
        public int Color { get; set; }
    }

    /// <summary>Standard curve row.</summary>
    public class CurveFitResultRow : ResultRow
    {
        /// <summary>Gets or sets what the row is.</summary>
        public CurveFitRowType RowType { get; set; }

        /// <summary>Gets or sets the sample group of the fit.</summary>
        public Guid FitGroup { get; set; }

        /// <summary>Gets or sets the given concentration.</summary>
        public double Concentration { get; set; }

        /// <summary>Gets or sets the measured (parent) value.</summary>
        public double ParentValue { get; set; }

        /// <summary>Gets or sets the concentration read from the curve.</summary>
        public double FittedConcentration { get; set; }

        /// <summary>Gets or sets whether the value lies outside the standards.</summary>
        public bool IsExtrapolated { get; set; }
    }

    /// <summary>Average of the standard replicates of a sample.</summary>
    public class CurveFitAverageRow : CurveFitResultRow
    {
        /// <summary>Gets or sets the average.</summary>
        public double AVG { get; set; }
    }

    /// <summary>Dose response row.</summary>
    public class DoseResponseResultRow : ResultRow
    {
        /// <summary>Gets or sets the sample group name.</summary>
        public string SampleGroup { get; set; }

        /// <summary>Gets or sets the measured (parent) value.</summary>
        public double ParentValue { get; set; }

        /// <summary>Gets or sets the effective dose level in percent.</summary>
        public double EDLevel { get; set; }
    }
}
