using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Brimerel.MIP.Platform.Domain.Resources;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The kind of a sample. Second names are declared equal to the first.
    /// </summary>
    public enum SampleType
    {
        /// <summary>An unknown (a sample to be determined).</summary>
        Unknown,
        /// <summary>A blank.</summary>
        Blank,
        /// <summary>A standard of known concentration.</summary>
        Standard,
        /// <summary>A control.</summary>
        Control,
        /// <summary>Second name of <see cref="Unknown"/>.</summary>
        [XmlIgnore] Sample = Unknown,
        /// <summary>Second name of <see cref="Unknown"/>.</summary>
        [XmlIgnore] RepeatedSample = Unknown,
        /// <summary>Second name of <see cref="Blank"/>.</summary>
        [XmlIgnore] BlankSample = Blank,
        /// <summary>Second name of <see cref="Blank"/>.</summary>
        [XmlIgnore] BlankCalibrator = Blank,
        /// <summary>Second name of <see cref="Blank"/>.</summary>
        [XmlIgnore] Background = Blank,
        /// <summary>Second name of <see cref="Standard"/>.</summary>
        [XmlIgnore] ConcentrationCalibrator = Standard,
        /// <summary>Second name of <see cref="Standard"/>.</summary>
        [XmlIgnore] DefaultStandard = Standard,
        /// <summary>Second name of <see cref="Control"/>.</summary>
        [XmlIgnore] ControlSample = Control,
        /// <summary>Second name of <see cref="Control"/>.</summary>
        [XmlIgnore] Target = Control,
    }

    /// <summary>
    /// A sample placed in the layout.
    /// </summary>
    [Serializable]
    public class Sample : Entity
    {
        /// <summary>Initializes a new instance of the <see cref="Sample"/> class.</summary>
        public Sample()
        {
            this.Groups = new List<SampleGroup>();
        }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the kind.</summary>
        public SampleType SampleType { get; set; }

        /// <summary>Gets or sets the concentration (standards).</summary>
        public decimal Concentration { get; set; }

        /// <summary>Gets or sets the dilution (unknowns).</summary>
        public decimal Dilution { get; set; }

        /// <summary>Gets or sets the concentration unit.</summary>
        public string Unit { get; set; }

        /// <summary>Gets or sets the groups the sample belongs to.</summary>
        public List<SampleGroup> Groups { get; set; }

        /// <summary>Gets or sets whether this sample is the specific blank of another sample.</summary>
        public bool IsSpecificBlank { get; set; }

        /// <summary>Gets or sets the specific blank of this sample, or null.</summary>
        public Sample SpecificBlank { get; set; }

        /// <summary>Returns the well of this sample nearest to the top left corner, and its plate.</summary>
        public Well GetTopLeftWell(PlateLayout layout, out Plate plate)
        {
            plate = null;
            Well result = null;
            foreach (var candidate in layout.Plates.OrderBy(p => p.PlateNumber))
            {
                var well = candidate.Wells
                    .Where(w => w.GetAllSamples().Contains(this))
                    .OrderBy(w => w.WellLocationY)
                    .ThenBy(w => w.WellLocationX)
                    .FirstOrDefault();
                if (well != null)
                {
                    plate = candidate;
                    result = well;
                    break;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// A named group of samples.
    /// </summary>
    [Serializable]
    public class SampleGroup : Entity
    {
        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// One placing of a sample in the layout.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ReaderReplicate))]
    public class Replicate : Entity
    {
        /// <summary>Gets or sets the sample.</summary>
        public Sample Sample { get; set; }
    }

    /// <summary>
    /// A replicate read by a microplate reader.
    /// </summary>
    [Serializable]
    public class ReaderReplicate : Replicate
    {
    }

    /// <summary>
    /// Helpers of the domain model.
    /// </summary>
    public static class Helpers
    {
        /// <summary>Returns the pale colour that marks wells of the sample type in the theme.</summary>
        public static Color GetLightSampleColor(this SampleType type, string theme)
        {
            var dark = theme == "Office2010Black" || theme == "MetropolisDark";
            switch (type)
            {
                case SampleType.Blank:
                    return dark ? Color.FromArgb(0x5A, 0x5C, 0x5E) : Color.FromArgb(0xF0, 0xF1, 0xF2);
                case SampleType.Standard:
                    return dark ? Color.FromArgb(0x3C, 0x6E, 0x3C) : Color.FromArgb(0xD4, 0xF5, 0xD4);
                case SampleType.Control:
                    return dark ? Color.FromArgb(0x80, 0x70, 0x20) : Color.FromArgb(0xFF, 0xF3, 0xB0);
                default:
                    return dark ? Color.FromArgb(0x2A, 0x5A, 0x80) : Color.FromArgb(0xD0, 0xEB, 0xFC);
            }
        }

        /// <summary>Returns the display name of the sample type.</summary>
        public static string GetLocalizedSampleType(this SampleType type)
        {
            switch (type)
            {
                case SampleType.Blank:
                    return Platform_Domain.SampleTypeBlank;
                case SampleType.Standard:
                    return Platform_Domain.SampleTypeStandard;
                case SampleType.Control:
                    return Platform_Domain.SampleTypeControl;
                default:
                    return Platform_Domain.SampleTypeUnknown;
            }
        }

        /// <summary>Returns the first of "name", "name (1)", "name (2)", ... that is not in <paramref name="existing"/>.</summary>
        public static string GetName(string name, List<string> existing)
        {
            var candidate = name;
            for (var i = 1; existing.Contains(candidate, StringComparer.OrdinalIgnoreCase); i++)
            {
                candidate = string.Format("{0} ({1})", name, i);
            }

            return candidate;
        }

        /// <summary>Returns a path beside <paramref name="path"/> with a numbered name that no file has yet.</summary>
        public static string GetNewFileName(string path)
        {
            var folder = Path.GetDirectoryName(path);
            var extension = Path.GetExtension(path);
            var existing = Directory.GetFiles(folder, "*" + extension).Select(Path.GetFileNameWithoutExtension).ToList();
            return Path.Combine(folder, GetName(Path.GetFileNameWithoutExtension(path), existing) + extension);
        }
    }
}
