namespace Brimerel.MIP.Reader.Domain
{
    using Brimerel.MIP.Platform.Domain;

    /// <summary>Dispenser priming and emptying limits of an instrument model.</summary>
    public abstract class DispenserCapability : IInsturmentCapability
    {
        private readonly uint min;
        private readonly uint max;
        private readonly uint increment;
        private readonly uint primeDefault;
        private readonly uint emptyDefault;

        /// <summary>Initializes a new instance of the <see cref="DispenserCapability"/> class.</summary>
        protected DispenserCapability(Instrument instrument, uint min, uint max, uint increment, uint primeDefault, uint emptyDefault)
        {
            this.Instrument = instrument;
            this.min = min;
            this.max = max;
            this.increment = increment;
            this.primeDefault = primeDefault;
            this.emptyDefault = emptyDefault;
        }

        /// <summary>Gets the instrument.</summary>
        public Instrument Instrument { get; private set; }

        /// <summary>Gets the volume range in microliters and the default of priming or emptying a dispenser.</summary>
        public void GetDispenserPrimingVolumeRange(out uint min, out uint max, out uint increment, out uint defaultVolume, bool prime)
        {
            min = this.min;
            max = this.max;
            increment = this.increment;
            defaultVolume = prime ? this.primeDefault : this.emptyDefault;
        }
    }
}

namespace Brimerel.MIP.Reader.Luminoskan.Domain
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the luminometer.</summary>
    public class InstrumentCapability : DispenserCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 500, 10000, 100, 2000, 2000)
        {
        }
    }
}

namespace Brimerel.MIP.Reader.Fluoroskan.Domain
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the fluorometer.</summary>
    public class InstrumentCapability : DispenserCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 500, 10000, 100, 2000, 2000)
        {
        }
    }
}

namespace Brimerel.MIP.Reader.FluoroskanFL.Domain
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the fluorometer and luminometer.</summary>
    public class InstrumentCapability : DispenserCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 500, 10000, 100, 2000, 2000)
        {
        }
    }
}

namespace Brimerel.MIP.Reader.VarioskanFlash.Domain
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the multimode reader.</summary>
    public class InstrumentCapability : DispenserCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 1000, 10000, 100, 2000, 2000)
        {
        }
    }
}

namespace Brimerel.MIP.Reader.Alpha.Domain
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the multimode reader with Alpha technology.</summary>
    public class InstrumentCapability : DispenserCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 1000, 10000, 100, 2000, 2000)
        {
        }
    }
}
