using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.Client.Layout
{
    /// <summary>
    /// The shape of plates and wells as the layout manager builds them: well grids from a template,
    /// well and plate names, and copies of a layout.
    /// </summary>
    internal static class LayoutGeometry
    {
        /// <summary>The name of new plates, followed by their number.</summary>
        internal const string PlateNamePrefix = "Plate";

        /// <summary>The name of new cuvettes, followed by their number.</summary>
        internal const string CuvetteNamePrefix = "Cuvette";

        /// <summary>The name of a specific blank, from the name of its sample.</summary>
        internal const string SpecificBlankNameFormat = "{0} Blank";

        /// <summary>Returns the name of the specific blank of a sample of the given name.</summary>
        internal static string GetSpecificBlankName(string sampleName)
        {
            return string.Format(CultureInfo.CurrentCulture, SpecificBlankNameFormat, sampleName);
        }

        /// <summary>Returns whether the template is a cuvette, whose plates hold one well each.</summary>
        internal static bool IsCuvette(PlateTemplate template)
        {
            return template != null && template.Type == PlateTemplateType.Cuvette;
        }

        /// <summary>
        /// Returns the columns and rows of a plate of the template; a cuvette is one well.
        /// </summary>
        internal static void GetSize(PlateTemplate template, out int columns, out int rows)
        {
            if (template == null || IsCuvette(template))
            {
                columns = 1;
                rows = 1;
                return;
            }

            columns = Math.Max(template.WellCountX, 0);
            rows = Math.Max(template.WellCountY, 0);
        }

        /// <summary>Returns whether the coordinate lies on a plate of the given size.</summary>
        internal static bool Contains(int columns, int rows, int x, int y)
        {
            return x >= 0 && y >= 0 && x < columns && y < rows;
        }

        /// <summary>
        /// Returns the name of a well: the row as letters (A..Z, then AA, AB, ...) and the column from 1, e.g. "B3".
        /// </summary>
        internal static string GetWellName(int x, int y)
        {
            return y.GetWellAddress(int.MaxValue, x);
        }

        /// <summary>Makes a well at the coordinate with a new id.</summary>
        internal static Well CreateWell(int x, int y)
        {
            return new Well { Id = Guid.NewGuid(), Name = GetWellName(x, y), WellLocationX = x, WellLocationY = y };
        }

        /// <summary>Makes the wells of a plate of the template, row by row.</summary>
        internal static List<Well> CreateWells(PlateTemplate template)
        {
            int columns;
            int rows;
            GetSize(template, out columns, out rows);
            var wells = new List<Well>(columns * rows);
            for (var y = 0; y < rows; y++)
            {
                for (var x = 0; x < columns; x++)
                {
                    wells.Add(CreateWell(x, y));
                }
            }

            return wells;
        }

        /// <summary>
        /// Returns the first of "Plate n" (or "Cuvette n"), counting from one more than the plates there are, that no plate has.
        /// </summary>
        internal static string GetNewPlateName(PlateTemplate template, ICollection<Plate> plates)
        {
            var prefix = IsCuvette(template) ? CuvetteNamePrefix : PlateNamePrefix;
            for (var number = plates.Count + 1; ; number++)
            {
                var name = string.Format(CultureInfo.CurrentCulture, "{0} {1}", prefix, number);
                if (plates.All(p => !string.Equals(p.Name, name, StringComparison.Ordinal)))
                {
                    return name;
                }
            }
        }

        /// <summary>
        /// Returns a copy of the layout that shares nothing with it, written and read back in the session file format,
        /// so that one sample stays one object across its wells.
        /// </summary>
        internal static PlateLayout Copy(PlateLayout layout)
        {
            return SessionSerializer.Copy(new Session { PlateLayout = layout }).PlateLayout;
        }
    }
}
