// Stands in for the reader instrument and its execution engine, which these machines lack: what the simulated reader measures.
namespace Brimerel.MIP.InstrumentSimulator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// Computes the values that the simulated reader measures from a session's plate layout: a blank level plus a response
    /// that rises with the concentration of the well's sample (c / (c + c50), c50 being the middle standard concentration),
    /// shaped by a band over the wavelengths, rising with the time of a kinetic loop, with a small spread from well to well.
    /// Everything follows from the layout, so a run gives the same values each time.
    /// </summary>
    internal class SimulatedSignal
    {
        private readonly PlateLayout layout;
        private readonly double halfConcentration;
        private readonly Dictionary<Guid, double> concentrations = new Dictionary<Guid, double>();

        /// <summary>Initializes a new instance of the <see cref="SimulatedSignal"/> class.</summary>
        public SimulatedSignal(PlateLayout layout)
        {
            this.layout = layout;
            var standards = layout.GetAllSamples(false)
                .Where(s => s.SampleType == SampleType.Standard && s.Concentration > 0)
                .Select(s => (double)s.Concentration)
                .Distinct()
                .OrderBy(c => c)
                .ToList();
            this.halfConcentration = standards.Count == 0 ? 1.0 : standards[standards.Count / 2];
        }

        /// <summary>Returns the value of one reading.</summary>
        /// <param name="technology">The technology of the measurement step.</param>
        /// <param name="plate">The plate.</param>
        /// <param name="well">The well; its sample decides the level.</param>
        /// <param name="excitation">The excitation (or absorbance) wavelength, 0 when none.</param>
        /// <param name="emission">The emission wavelength, 0 when none.</param>
        /// <param name="point">The index of the point inside the well.</param>
        /// <param name="kineticSeconds">The time since the start of the kinetic loop, or null outside one.</param>
        public double GetValue(MeasurementSuperTechnologyType technology, Plate plate, Well well, int excitation, int emission, int point, double? kineticSeconds)
        {
            var c = this.GetConcentration(well.GetFirstSample());
            var response = c / (c + this.halfConcentration);

            double blank, top, decimals;
            double band = 1;
            switch (technology)
            {
                case MeasurementSuperTechnologyType.Photometric:
                    blank = 0.05;
                    top = 2.0;
                    decimals = 4;
                    band = Band(excitation, 450, 80);
                    break;
                case MeasurementSuperTechnologyType.Fluorescence:
                    blank = 150;
                    top = 50000;
                    decimals = 0;
                    band = Band(excitation, 485, 40) * Band(emission, 520, 40);
                    break;
                case MeasurementSuperTechnologyType.TimeResolvedFluorescence:
                    blank = 300;
                    top = 80000;
                    decimals = 0;
                    band = Band(excitation, 340, 40) * Band(emission, 615, 30);
                    break;
                case MeasurementSuperTechnologyType.Luminescence:
                    blank = 40;
                    top = 100000;
                    decimals = 0;
                    band = Band(emission, 560, 70);
                    break;
                case MeasurementSuperTechnologyType.Alpha:
                    blank = 500;
                    top = 200000;
                    decimals = 0;
                    band = Band(emission, 615, 60);
                    break;
                default:
                    blank = 10;
                    top = 1000;
                    decimals = 0;
                    break;
            }

            // Kinetics: the response grows by a fifth a minute; points of one well differ by up to 2 %.
            var time = kineticSeconds.HasValue ? 1 + (kineticSeconds.Value / 300.0) : 1;
            var pointFactor = 1 + (0.01 * ((point % 5) - 2));

            // A deterministic spread of up to 2 % between wells, so replicates differ a little.
            var spread = 1 + (0.005 * ((((plate.PlateNumber * 31) + (well.WellLocationX * 7) + (well.WellLocationY * 13)) % 9) - 4));

            return Math.Round((blank + (top * response * band * time * pointFactor)) * spread, (int)decimals);
        }

        /// <summary>The share of the signal at a wavelength: a bell around the peak; 1 when the wavelength is not given.</summary>
        private static double Band(int wavelength, double peak, double width)
        {
            if (wavelength == 0)
            {
                return 1;
            }

            var distance = (wavelength - peak) / width;
            return Math.Exp(-0.5 * distance * distance);
        }

        /// <summary>
        /// Returns the concentration the simulation gives a sample: 0 for blanks and empty wells, the given concentration for
        /// standards and controls, and for unknowns a value from the sample's first well, divided by its dilution.
        /// </summary>
        private double GetConcentration(Sample sample)
        {
            if (sample == null || sample.SampleType == SampleType.Blank)
            {
                return 0;
            }

            if (sample.Concentration > 0 && sample.SampleType != SampleType.Unknown)
            {
                return (double)sample.Concentration;
            }

            double concentration;
            if (!this.concentrations.TryGetValue(sample.Id, out concentration))
            {
                Plate plate;
                var well = sample.GetTopLeftWell(this.layout, out plate);
                var position = well == null ? 0 : ((plate.PlateNumber * 17) + (well.WellLocationX * 5) + (well.WellLocationY * 11)) % 20;
                concentration = this.halfConcentration * (0.25 + (0.15 * position));
                if (sample.Dilution > 1)
                {
                    concentration /= (double)sample.Dilution;
                }

                this.concentrations[sample.Id] = concentration;
            }

            return concentration;
        }
    }
}
