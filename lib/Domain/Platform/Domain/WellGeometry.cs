using System;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The size of a well of a plate template and the grid of measurement points across it: the wells of a plate
    /// of the standard footprint (108 mm of wells across) take about 70 % of their pitch, and points lie 1 mm apart.
    /// The result rules read measurement points by it, and the simulated reader writes them by it.
    /// </summary>
    public static class WellGeometry
    {
        private const double WellRowLengthMicrometers = 108000;
        private const double WellToPitchRatio = 0.7;
        private const double PointDistanceMicrometers = 1000;

        /// <summary>Returns the well diameter (µm) of a template.</summary>
        public static uint GetWellDiameter(PlateTemplate template)
        {
            var columns = template != null && template.WellCountX > 0 ? template.WellCountX : 12;
            return (uint)(WellRowLengthMicrometers / columns * WellToPitchRatio);
        }

        /// <summary>Returns how many measurement points fit across a well: the template's own count, else as many as fit 1 mm apart.</summary>
        public static int GetPointCount(PlateTemplate template)
        {
            if (template != null && template.WellDiameterPointCount > 0)
            {
                return template.WellDiameterPointCount;
            }

            return Math.Max(1, (int)(GetWellDiameter(template) / PointDistanceMicrometers));
        }
    }
}
