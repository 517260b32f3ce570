using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// A model of instrument.
    /// </summary>
    [Serializable]
    public class InstrumentType
    {
        /// <summary>Gets or sets the identifier.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets the product number.</summary>
        public short ProductId { get; set; }

        /// <summary>Gets or sets the model identifier, e.g. the family name.</summary>
        public string Identifier { get; set; }

        /// <summary>Gets or sets the display name.</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// The kind of an instrument module.
    /// </summary>
    public enum InstrumentModuleKind
    {
        /// <summary>A measurement module.</summary>
        Measurement,
        /// <summary>An incubator.</summary>
        Incubator,
        /// <summary>A dispenser.</summary>
        Dispenser,
        /// <summary>Bottom optics.</summary>
        BottomOptics,
        /// <summary>A cuvette port.</summary>
        Cuvette,
        /// <summary>Gas control.</summary>
        GasControl,
    }

    /// <summary>
    /// A module of an instrument.
    /// </summary>
    [Serializable]
    public class InstrumentModule
    {
        /// <summary>Gets or sets the display name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the kind.</summary>
        public InstrumentModuleKind Kind { get; set; }

        /// <summary>Gets or sets whether the module is an option rather than standard equipment.</summary>
        public bool IsOptional { get; set; }

        /// <summary>Gets or sets whether the module is installed.</summary>
        public bool IsInstalled { get; set; }
    }

    /// <summary>
    /// A dispenser of an instrument.
    /// </summary>
    [Serializable]
    public class DispenserParameter
    {
        /// <summary>Gets or sets the dispenser number.</summary>
        public uint Dispenser { get; set; }

        /// <summary>Gets or sets the display name.</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// The gas control targets of an instrument (1/10 %), <see cref="int.MinValue"/> when not set.
    /// </summary>
    [Serializable]
    public class InstrumentExtraSettings
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentExtraSettings"/> class.</summary>
        public InstrumentExtraSettings()
        {
            this.GasControlOxygenLevel = int.MinValue;
            this.GasControlCarbonDioxideLevel = int.MinValue;
        }

        /// <summary>Gets or sets the oxygen target.</summary>
        public int GasControlOxygenLevel { get; set; }

        /// <summary>Gets or sets the carbon dioxide target.</summary>
        public int GasControlCarbonDioxideLevel { get; set; }
    }

    /// <summary>
    /// An instrument (or a simulator, or a snapshot of one saved with a session).
    /// </summary>
    [Serializable]
    public class Instrument : Entity
    {
        /// <summary>Initializes a new instance of the <see cref="Instrument"/> class.</summary>
        public Instrument()
        {
            this.Modules = new List<InstrumentModule>();
            this.Dispensers = new List<DispenserParameter>();
            this.Filters = new List<InstrumentFilter>();
            this.IncubatorSetTemperature = int.MinValue;
            this.ExtraSettings = new InstrumentExtraSettings();
        }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the serial number.</summary>
        public string SerialNumber { get; set; }

        /// <summary>Gets or sets the model.</summary>
        public InstrumentType InstrumentType { get; set; }

        /// <summary>Gets or sets whether the instrument is simulated.</summary>
        public bool IsSimulator { get; set; }

        /// <summary>Gets or sets whether this is a recorded copy rather than the live instrument.</summary>
        public bool IsSnapshot { get; set; }

        /// <summary>Gets or sets the incubator target (1/10 °C), or <see cref="int.MinValue"/> when none is set.</summary>
        public int IncubatorSetTemperature { get; set; }

        /// <summary>Gets or sets the gas control targets.</summary>
        public InstrumentExtraSettings ExtraSettings { get; set; }

        /// <summary>Gets or sets the modules.</summary>
        public List<InstrumentModule> Modules { get; set; }

        /// <summary>Gets or sets the dispensers.</summary>
        public List<DispenserParameter> Dispensers { get; set; }

        /// <summary>Gets or sets the installed filters.</summary>
        public List<InstrumentFilter> Filters { get; set; }

        /// <summary>Returns the modules, optionally with the optional ones and only the installed ones.</summary>
        public IEnumerable<InstrumentModule> GetInstrumentModules(bool includeOptional, bool installedOnly)
        {
            return this.Modules.Where(m => (includeOptional || !m.IsOptional) && (!installedOnly || m.IsInstalled));
        }

        /// <summary>Returns the dispensers.</summary>
        public IEnumerable<DispenserParameter> GetDispenserParameters()
        {
            return this.Dispensers;
        }

        /// <summary>Returns the filters of a container of a module, by position.</summary>
        public IList<Filter> GetFilters(InstrumentModuleType module, FilterContainerType container)
        {
            return this.Filters.Where(f => f.Module == module && f.Container == container).OrderBy(f => f.Position).Cast<Filter>().ToList();
        }

        /// <summary>Returns the gas control targets.</summary>
        public InstrumentExtraSettings GetExtraSettings()
        {
            return this.ExtraSettings;
        }

        /// <summary>Returns whether a dispenser is installed.</summary>
        public bool HasDispenser()
        {
            return this.IsInstalled(InstrumentModuleKind.Dispenser);
        }

        /// <summary>Returns whether bottom optics are installed.</summary>
        public bool IsBottomOpticsInstalled()
        {
            return this.IsInstalled(InstrumentModuleKind.BottomOptics);
        }

        /// <summary>Returns whether a cuvette port is installed.</summary>
        public bool IsCuvetteInstalled()
        {
            return this.IsInstalled(InstrumentModuleKind.Cuvette);
        }

        /// <summary>Returns whether gas control is installed.</summary>
        public bool IsGasControlInstalled()
        {
            return this.IsInstalled(InstrumentModuleKind.GasControl);
        }

        /// <summary>Returns whether an incubator is installed.</summary>
        public bool IsIncubatorInstalled()
        {
            return this.IsInstalled(InstrumentModuleKind.Incubator);
        }

        /// <summary>Takes over the description of another instrument, keeping the identity and snapshot flag.</summary>
        public void ReplaceWith(Instrument other)
        {
            this.Name = other.Name;
            this.SerialNumber = other.SerialNumber;
            this.InstrumentType = other.InstrumentType;
            this.IsSimulator = other.IsSimulator;
            this.Modules = other.Modules.ToList();
            this.Dispensers = other.Dispensers.ToList();
            this.Filters = other.Filters.ToList();
            this.IncubatorSetTemperature = other.IncubatorSetTemperature;
            this.ExtraSettings = other.ExtraSettings;
        }

        /// <summary>Returns whether the other object is an instrument with the same serial number: one reader, whichever copy of it.</summary>
        public override bool Equals(object obj)
        {
            var other = obj as Instrument;
            return other != null && this.SerialNumber == other.SerialNumber;
        }

        /// <summary>Returns the hash code of the serial number.</summary>
        public override int GetHashCode()
        {
            return this.SerialNumber != null ? this.SerialNumber.GetHashCode() : 0;
        }

        private bool IsInstalled(InstrumentModuleKind kind)
        {
            return this.Modules.Any(m => m.Kind == kind && m.IsInstalled);
        }
    }

    /// <summary>
    /// What an instrument model can do, as the module asks it.
    /// </summary>
    public interface IInsturmentCapability
    {
        /// <summary>Gets the volume range and default of priming (or emptying) a dispenser.</summary>
        void GetDispenserPrimingVolumeRange(out uint min, out uint max, out uint increment, out uint defaultVolume, bool prime);
    }

    /// <summary>
    /// A filter of an instrument module.
    /// </summary>
    [Serializable]
    public class Filter
    {
        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the position in the filter container.</summary>
        public int Position { get; set; }

        /// <summary>Gets or sets the wavelength (nm).</summary>
        public int Wavelength { get; set; }

        /// <summary>Gets or sets the bandwidth (nm); null where the filter has none.</summary>
        public int? Bandwidth { get; set; }
    }

    /// <summary>
    /// A filter installed in a container of an instrument module.
    /// </summary>
    [Serializable]
    public class InstrumentFilter : Filter
    {
        /// <summary>Gets or sets the module.</summary>
        public InstrumentModuleType Module { get; set; }

        /// <summary>Gets or sets the container.</summary>
        public FilterContainerType Container { get; set; }
    }
}
