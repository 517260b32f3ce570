namespace Brimerel.MIP.Reader.ResultDataStructures
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>An excitation/emission wavelength pair.</summary>
    public class WavelengthPair : IEquatable<WavelengthPair>
    {
        /// <summary>Initializes a new instance of the <see cref="WavelengthPair"/> class.</summary>
        public WavelengthPair(int ex, int em)
        {
            this.Ex = ex;
            this.Em = em;
        }

        /// <summary>Gets the excitation wavelength.</summary>
        public int Ex { get; private set; }

        /// <summary>Gets the emission wavelength.</summary>
        public int Em { get; private set; }

        /// <summary>Returns whether both wavelengths are equal.</summary>
        public bool Equals(WavelengthPair other)
        {
            return other != null && other.Ex == this.Ex && other.Em == this.Em;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as WavelengthPair);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return (this.Ex * 397) ^ this.Em;
        }
    }

    /// <summary>Describes the wavelengths of result data.</summary>
    public class WavelengthInfo : IEquatable<WavelengthInfo>
    {
        /// <summary>Gets or sets the single wavelengths (excitation or emission), or null.</summary>
        public List<int> Wavelengths { get; set; }

        /// <summary>Gets or sets the wavelength pairs, or null.</summary>
        public List<WavelengthPair> WavelengthPairs { get; set; }

        /// <summary>Gets or sets the side of <see cref="Wavelengths"/> for a single wavelength.</summary>
        public WavelengthType? SingleWavelengthType { get; set; }

        /// <summary>Gets or sets the side of <see cref="Wavelengths"/> for several wavelengths.</summary>
        public WavelengthType? MultiWavelengthType { get; set; }

        /// <summary>Gets or sets the side held fixed in a spectrum of pairs.</summary>
        public WavelengthType? FixedWavelengthType { get; set; }

        /// <summary>Gets or sets whether the data is a spectrum.</summary>
        public bool IsSpectrum { get; set; }

        /// <summary>Gets or sets the technology format of the wavelengths.</summary>
        public WavelengthFormat WavelengthFormat { get; set; }

        /// <summary>Gets whether there are wavelength pairs.</summary>
        public bool HasWavelengthPairs
        {
            get { return this.WavelengthPairs != null && this.WavelengthPairs.Count > 0; }
        }

        /// <summary>Gets whether there are no wavelengths at all.</summary>
        public bool HasNoWavelengths
        {
            get { return !this.HasWavelengthPairs && (this.Wavelengths == null || this.Wavelengths.Count == 0); }
        }

        /// <summary>Gets whether exactly one wavelength or pair is given.</summary>
        public bool IsSingleWavelength
        {
            get { return !this.IsSpectrum && ((this.Wavelengths != null && this.Wavelengths.Count == 1) || (this.WavelengthPairs != null && this.WavelengthPairs.Count == 1)); }
        }

        /// <summary>Gets whether several single wavelengths or pairs are given.</summary>
        public bool IsMultiWavelength
        {
            get { return !this.IsSpectrum && ((this.Wavelengths != null && this.Wavelengths.Count > 1) || (this.WavelengthPairs != null && this.WavelengthPairs.Count > 1)); }
        }

        /// <summary>Gets whether the data carries excitation wavelengths.</summary>
        public bool HasExcitationWavelengths
        {
            get { return this.HasWavelengthPairs || (this.Wavelengths != null && this.Wavelengths.Count > 0 && this.Side == WavelengthType.Excitation); }
        }

        /// <summary>Gets whether the data carries emission wavelengths.</summary>
        public bool HasEmissionWavelengths
        {
            get { return this.HasWavelengthPairs || (this.Wavelengths != null && this.Wavelengths.Count > 0 && this.Side == WavelengthType.Emission); }
        }

        /// <summary>Gets whether the data is a spectrum that scans the emission side.</summary>
        public bool IsEmissionSpectrum
        {
            get { return this.IsSpectrum && (this.HasWavelengthPairs ? this.FixedWavelengthType == WavelengthType.Excitation : this.Side == WavelengthType.Emission); }
        }

        /// <summary>Gets whether the data is a spectrum that scans the excitation side.</summary>
        public bool IsExcitationSpectrum
        {
            get { return this.IsSpectrum && (this.HasWavelengthPairs ? this.FixedWavelengthType == WavelengthType.Emission : this.Side == WavelengthType.Excitation); }
        }

        private WavelengthType? Side
        {
            get { return this.MultiWavelengthType ?? this.SingleWavelengthType ?? (this.FixedWavelengthType == WavelengthType.Excitation ? WavelengthType.Emission : WavelengthType.Excitation); }
        }

        /// <summary>Returns the wavelengths as pairs; a single wavelength gets 0 on the other side.</summary>
        public IEnumerable<WavelengthPair> ToWavelengthPairList()
        {
            if (this.HasWavelengthPairs)
            {
                return this.WavelengthPairs.ToList();
            }

            var excitation = this.Side == WavelengthType.Excitation;
            return (this.Wavelengths ?? new List<int>()).Select(w => excitation ? new WavelengthPair(w, 0) : new WavelengthPair(0, w)).ToList();
        }

        /// <summary>Returns the limits (start min, start max, end min, end max) of a spectral reduction range.</summary>
        public Tuple<int, int, int, int> GetSpectralStartEndMinMaxRanges(CalculationType calculationType, int? start, int? end)
        {
            var all = this.HasWavelengthPairs
                ? this.WavelengthPairs.Select(p => this.FixedWavelengthType == WavelengthType.Emission ? p.Ex : p.Em).ToList()
                : (this.Wavelengths ?? new List<int>());
            var min = all.Count > 0 ? all.Min() : 0;
            var max = all.Count > 0 ? all.Max() : 0;
            if (calculationType == CalculationType.MaximumSingleWaveLength)
            {
                return Tuple.Create(min, max, min, max);
            }

            return Tuple.Create(min, Math.Max(min, Math.Min(max, end ?? max)), Math.Min(max, Math.Max(min, start ?? min)), max);
        }

        /// <summary>Returns whether both describe the same wavelengths.</summary>
        public bool Equals(WavelengthInfo other)
        {
            return other != null && other.IsSpectrum == this.IsSpectrum && other.WavelengthFormat == this.WavelengthFormat
                && other.SingleWavelengthType == this.SingleWavelengthType && other.MultiWavelengthType == this.MultiWavelengthType
                && other.FixedWavelengthType == this.FixedWavelengthType
                && (other.Wavelengths ?? new List<int>()).SequenceEqual(this.Wavelengths ?? new List<int>())
                && (other.WavelengthPairs ?? new List<WavelengthPair>()).SequenceEqual(this.WavelengthPairs ?? new List<WavelengthPair>());
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as WavelengthInfo);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.IsSpectrum.GetHashCode() ^ (this.Wavelengths != null ? this.Wavelengths.Count : 0) ^ ((this.WavelengthPairs != null ? this.WavelengthPairs.Count : 0) << 8);
        }
    }

    /// <summary>The result data of one step, as the calculation produced it.</summary>
    public class ResultItem
    {
        /// <summary>Initializes a new instance of the <see cref="ResultItem"/> class.</summary>
        public ResultItem()
        {
            this.ResultData = new List<ResultRow>();
            this.CalculatedExpressions = new Dictionary<string, List<double>>();
        }

        /// <summary>Gets or sets the rows.</summary>
        public List<ResultRow> ResultData { get; set; }

        /// <summary>Gets or sets the kind of data.</summary>
        public ResultDataType ResultDataType { get; set; }

        /// <summary>Gets or sets the measurement technology.</summary>
        public MeasurementSuperTechnologyType TechnologyType { get; set; }

        /// <summary>Gets or sets the wavelengths of the data.</summary>
        public WavelengthInfo WavelengthInfo { get; set; }

        /// <summary>Gets or sets whether the data has kinetic iterations.</summary>
        public bool IsKinetic { get; set; }

        /// <summary>Gets or sets whether the iterations come from repeated data sources, not a kinetic loop.</summary>
        public bool IsPseudoKinetic { get; set; }

        /// <summary>Gets or sets whether the wells have several measurement points.</summary>
        public bool IsMultipoint { get; set; }

        /// <summary>Gets or sets the values of the expressions a QC step evaluated, by expression.</summary>
        public Dictionary<string, List<double>> CalculatedExpressions { get; set; }

        /// <summary>Gets whether the data is a spectrum.</summary>
        public bool IsSpectral
        {
            get { return this.WavelengthInfo != null && this.WavelengthInfo.IsSpectrum; }
        }

        /// <summary>Gets whether the data has one wavelength.</summary>
        public bool IsSingleWavelength
        {
            get { return this.WavelengthInfo != null && this.WavelengthInfo.IsSingleWavelength; }
        }

        /// <summary>Gets whether the data has several wavelengths.</summary>
        public bool IsMultiWavelength
        {
            get { return this.WavelengthInfo != null && this.WavelengthInfo.IsMultiWavelength; }
        }

        /// <summary>Gets whether the data has no wavelengths.</summary>
        public bool IsNoWavelength
        {
            get { return this.WavelengthInfo == null || this.WavelengthInfo.HasNoWavelengths; }
        }

        /// <summary>Returns a copy of this item with no rows.</summary>
        public ResultItem CloneWithoutResults()
        {
            var clone = (ResultItem)this.MemberwiseClone();
            clone.ResultData = new List<ResultRow>();
            return clone;
        }
    }
}
