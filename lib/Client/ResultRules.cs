using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.Client
{
    /// <summary>
    /// The rules of the result steps of a session: the colours of new classification categories and where the
    /// measurement points of a multipoint well lie on the well's point grid.
    /// </summary>
    public class ResultRules : IResultRules
    {
        private static readonly IList<int> Colors = new List<int>
        {
            unchecked((int)0xFF00B050), // green
            unchecked((int)0xFFFF0000), // red
            unchecked((int)0xFFFFC000), // amber
            unchecked((int)0xFF0070C0), // blue
            unchecked((int)0xFF7030A0), // purple
            unchecked((int)0xFF808080), // grey
        }.AsReadOnly();

        private readonly Session session;

        /// <summary>Initializes a new instance of the <see cref="ResultRules"/> class.</summary>
        /// <param name="session">The session.</param>
        public ResultRules(Session session)
        {
            this.session = session;
        }

        /// <summary>Gets the default colours (ARGB) of the classification categories, by the categories' order.</summary>
        public IList<int> ClassificationDefaultColors
        {
            get { return Colors; }
        }

        /// <summary>
        /// Returns the points across a well and their distance (µm) for a multipoint measurement step on a plate: the
        /// step's own grid size, else the plate template's; false when the plate or step is unknown or not multipoint.
        /// </summary>
        public bool GetPointCountAndDistance(Guid plateId, Guid stepId, out uint pointCount, out uint spotDistance)
        {
            pointCount = 0;
            spotDistance = 0;
            var plate = this.session.PlateLayout.Plates.FirstOrDefault(p => p.Id == plateId);
            var step = this.session.Protocol.GetProtocolStep(stepId) as MeasurementStep;
            if (plate == null || step == null || !(step.IsMultipoint || (step.IsFluoroSpotEquivalentMeasurement ?? false)))
            {
                return false;
            }

            var template = plate.PlateTemplate ?? this.session.PlateLayout.DefaultPlateTemplate;
            pointCount = (uint)(step.WellDiameterPointCount > 0 ? step.WellDiameterPointCount : WellGeometry.GetPointCount(template));
            spotDistance = WellGeometry.GetWellDiameter(template) / pointCount;
            return true;
        }

        /// <summary>
        /// Returns the grid column and row of a measurement point given as its offset (µm) from the well centre:
        /// the offset in spot distances from the middle of the grid; false when it falls outside the grid.
        /// </summary>
        public bool GetWellGridPoint(uint pointCount, uint spotDistance, int wellPointX, int wellPointY, out uint gridPointX, out uint gridPointY)
        {
            gridPointX = 0;
            gridPointY = 0;
            if (pointCount == 0 || spotDistance == 0)
            {
                return false;
            }

            var centre = (pointCount - 1) / 2.0;
            var x = Math.Round(centre + ((double)wellPointX / spotDistance), MidpointRounding.AwayFromZero);
            var y = Math.Round(centre + ((double)wellPointY / spotDistance), MidpointRounding.AwayFromZero);
            if (x < 0 || y < 0 || x >= pointCount || y >= pointCount)
            {
                return false;
            }

            gridPointX = (uint)x;
            gridPointY = (uint)y;
            return true;
        }
    }
}
