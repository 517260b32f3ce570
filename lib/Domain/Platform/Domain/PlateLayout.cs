using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The plates of a session and the samples placed in their wells.
    /// </summary>
    [Serializable]
    public class PlateLayout : Entity
    {
        /// <summary>Initializes a new instance of the <see cref="PlateLayout"/> class.</summary>
        public PlateLayout()
        {
            this.Plates = new List<Plate>();
            this.SampleGroups = new List<SampleGroup>();
        }

        /// <summary>Gets or sets the template of new plates.</summary>
        public PlateTemplate DefaultPlateTemplate { get; set; }

        /// <summary>Gets or sets the plates.</summary>
        public List<Plate> Plates { get; set; }

        /// <summary>Gets or sets the sample groups.</summary>
        public List<SampleGroup> SampleGroups { get; set; }

        /// <summary>Returns whether the layout holds cuvettes rather than plates.</summary>
        public bool IsCuvetteLayout()
        {
            return this.DefaultPlateTemplate != null && this.DefaultPlateTemplate.Type == PlateTemplateType.Cuvette;
        }

        /// <summary>Returns the wells of all plates.</summary>
        public IEnumerable<Well> GetAllWells()
        {
            return this.Plates.SelectMany(p => p.Wells);
        }

        /// <summary>
        /// Returns each sample placed in the layout once, in well order.
        /// </summary>
        /// <param name="removeInternalReplicate">Whether the specific blanks that belong to a sample are left out.</param>
        public List<Sample> GetAllSamples(bool removeInternalReplicate)
        {
            return this.GetAllWells()
                .SelectMany(w => w.GetAllSamples())
                .Where(s => !removeInternalReplicate || !s.IsSpecificBlank)
                .Distinct()
                .ToList();
        }

        /// <summary>Returns the sample in the well at the coordinate of the plate, or null.</summary>
        public Sample GetSample(Guid plateId, WellCoordinate coordinate)
        {
            var plate = this.Plates.FirstOrDefault(p => p.Id == plateId);
            var well = plate != null ? plate.Wells.FirstOrDefault(w => w.WellLocationX == coordinate.X && w.WellLocationY == coordinate.Y) : null;
            return well != null ? well.GetFirstSample() : null;
        }

        /// <summary>
        /// Makes every reference to one sample, replicate and sample group the same object again
        /// after the layout was read from a file, where each reference was written out whole.
        /// </summary>
        internal void ShareReferences()
        {
            var groups = this.SampleGroups.GroupBy(g => g.Id).ToDictionary(g => g.Key, g => g.First());
            var samples = new Dictionary<Guid, Sample>();
            var replicates = new Dictionary<Guid, Replicate>();
            Func<Sample, Sample> share = null;
            share = s =>
            {
                if (s == null)
                {
                    return null;
                }

                Sample known;
                if (samples.TryGetValue(s.Id, out known))
                {
                    return known;
                }

                samples[s.Id] = s;
                s.Groups = s.Groups.Select(g => groups.ContainsKey(g.Id) ? groups[g.Id] : g).ToList();
                s.SpecificBlank = share(s.SpecificBlank);
                return s;
            };

            foreach (var well in this.GetAllWells().Where(w => w.Replicate != null))
            {
                Replicate replicate;
                if (replicates.TryGetValue(well.Replicate.Id, out replicate))
                {
                    well.Replicate = replicate;
                }
                else
                {
                    replicates[well.Replicate.Id] = well.Replicate;
                    well.Replicate.Sample = share(well.Replicate.Sample);
                }
            }
        }
    }

    /// <summary>
    /// A plate (or cuvette) of the layout.
    /// </summary>
    [Serializable]
    public class Plate : Entity
    {
        /// <summary>Initializes a new instance of the <see cref="Plate"/> class.</summary>
        public Plate()
        {
            this.Wells = new List<Well>();
        }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the position of the plate in the layout.</summary>
        public int PlateNumber { get; set; }

        /// <summary>Gets or sets the template.</summary>
        public PlateTemplate PlateTemplate { get; set; }

        /// <summary>Gets or sets the wells.</summary>
        public List<Well> Wells { get; set; }

        /// <summary>Returns whether no well holds a sample.</summary>
        public bool IsEmpty()
        {
            return this.Wells.All(w => w.GetFirstSample() == null);
        }
    }

    /// <summary>
    /// A well of a plate.
    /// </summary>
    [Serializable]
    public class Well : Entity
    {
        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the replicate placed in the well, or null.</summary>
        public Replicate Replicate { get; set; }

        /// <summary>Gets or sets the column (0-based).</summary>
        public int WellLocationX { get; set; }

        /// <summary>Gets or sets the row (0-based).</summary>
        public int WellLocationY { get; set; }

        /// <summary>Returns the coordinate of the well.</summary>
        public WellCoordinate GetCoordinate()
        {
            return new WellCoordinate(this.WellLocationX, this.WellLocationY);
        }

        /// <summary>Returns the sample of the replicate in the well, or null.</summary>
        public Sample GetFirstSample()
        {
            return this.Replicate != null ? this.Replicate.Sample : null;
        }

        /// <summary>Returns the sample in the well and its specific blank.</summary>
        public IEnumerable<Sample> GetAllSamples()
        {
            var sample = this.GetFirstSample();
            if (sample != null)
            {
                yield return sample;
                if (sample.SpecificBlank != null)
                {
                    yield return sample.SpecificBlank;
                }
            }
        }
    }

    /// <summary>
    /// The column (X) and row (Y) of a well, both 0-based.
    /// </summary>
    [Serializable]
    public class WellCoordinate : IEquatable<WellCoordinate>
    {
        /// <summary>Initializes a new instance of the <see cref="WellCoordinate"/> class.</summary>
        public WellCoordinate()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="WellCoordinate"/> class.</summary>
        public WellCoordinate(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>Gets or sets the column.</summary>
        public int X { get; set; }

        /// <summary>Gets or sets the row.</summary>
        public int Y { get; set; }

        /// <summary>Returns whether both coordinates are equal.</summary>
        public bool Equals(WellCoordinate other)
        {
            return other != null && other.X == this.X && other.Y == this.Y;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as WellCoordinate);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return (this.X * 397) ^ this.Y;
        }
    }

    /// <summary>
    /// The kind of a plate template.
    /// </summary>
    public enum PlateTemplateType
    {
        /// <summary>Unknown plate.</summary>
        UnknownPlate,
        /// <summary>Microplate.</summary>
        Plate,
        /// <summary>Cuvette.</summary>
        Cuvette,
        /// <summary>Micro-drop plate.</summary>
        MicroDrop,
        /// <summary>PCR plate.</summary>
        Pcr,
        /// <summary>Tube rack.</summary>
        Rack,
        /// <summary>Single tube.</summary>
        Tube,
        /// <summary>Envelope.</summary>
        Envelope,
        /// <summary>Template by columns.</summary>
        Columns,
        /// <summary>Second name of <see cref="Plate"/>: a plate of wells, as the layout editor names it.</summary>
        [XmlIgnore] Well = Plate,
        /// <summary>Second name of <see cref="MicroDrop"/>, as the layout editor names it.</summary>
        [XmlIgnore] Microdrop1 = MicroDrop,
        /// <summary>Second name of <see cref="UnknownPlate"/>.</summary>
        [XmlIgnore] General = UnknownPlate,
        /// <summary>Second name of <see cref="Plate"/>.</summary>
        [XmlIgnore] Microplate = Plate,
        /// <summary>Second name of <see cref="Plate"/>.</summary>
        [XmlIgnore] Micro = Plate,
        /// <summary>Second name of <see cref="Plate"/>.</summary>
        [XmlIgnore] Normal = Plate,
        /// <summary>Second name of <see cref="MicroDrop"/>.</summary>
        [XmlIgnore] Micro_Drop = MicroDrop,
    }

    /// <summary>
    /// The geometry of a plate.
    /// </summary>
    [Serializable]
    public class PlateTemplate : Entity
    {
        /// <summary>Initializes a new instance of the <see cref="PlateTemplate"/> class.</summary>
        public PlateTemplate()
        {
            this.InstrumentTypes = new List<InstrumentType>();
        }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the kind.</summary>
        public PlateTemplateType Type { get; set; }

        /// <summary>Gets or sets whether the user marked the template as a favourite.</summary>
        public bool IsFavorite { get; set; }

        /// <summary>Gets or sets the number of columns.</summary>
        public int WellCountX { get; set; }

        /// <summary>Gets or sets the number of rows.</summary>
        public int WellCountY { get; set; }

        /// <summary>Gets the number of wells.</summary>
        [XmlIgnore]
        public int WellCount
        {
            get { return this.WellCountX * this.WellCountY; }
        }

        /// <summary>Gets or sets how many measurement points fit across one well.</summary>
        public int WellDiameterPointCount { get; set; }

        /// <summary>Gets or sets the instrument types the template is meant for.</summary>
        public List<InstrumentType> InstrumentTypes { get; set; }

        /// <summary>Returns the number of wells.</summary>
        public int GetWellCount()
        {
            return this.WellCount;
        }
    }

    /// <summary>
    /// Extension methods of wells.
    /// </summary>
    public static class WellExtensions
    {
        /// <summary>Returns the wells in an array indexed [column, row] of the given size; places without a well stay null.</summary>
        public static Well[,] ToArray(this IEnumerable<Well> wells, int columns, int rows)
        {
            var array = new Well[columns, rows];
            foreach (var well in wells)
            {
                array[well.WellLocationX, well.WellLocationY] = well;
            }

            return array;
        }
    }
}
