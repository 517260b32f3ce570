using System;

namespace Brimerel.MIP.Platform.Domain.General
{
    /// <summary>
    /// A measurement point of the grid across a well; row and column are 1-based.
    /// </summary>
    public class WellPoint
    {
        /// <summary>Initializes a new instance of the <see cref="WellPoint"/> class.</summary>
        public WellPoint(int row, int column, bool isVisible)
        {
            this.Row = row;
            this.Column = column;
            this.IsVisible = isVisible;
        }

        /// <summary>Gets the row (1-based).</summary>
        public int Row { get; private set; }

        /// <summary>Gets the column (1-based).</summary>
        public int Column { get; private set; }

        /// <summary>Gets or sets whether the point lies inside the well.</summary>
        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// The square grid of measurement points across a round well.
    /// </summary>
    public class WellGrid
    {
        private WellPoint[,] points;

        /// <summary>Initializes a new instance of the <see cref="WellGrid"/> class.</summary>
        public WellGrid(int gridDimension)
        {
            this.UpdateSize(gridDimension);
        }

        /// <summary>Gets the number of points across the well.</summary>
        public int GridDimension { get; private set; }

        /// <summary>Makes the grid of the given size; points outside the round well are not visible.</summary>
        public void UpdateSize(int gridDimension)
        {
            this.GridDimension = gridDimension;
            var inside = Common.CommonHelpers.CreateAllPointsInsideWellSelected(gridDimension);
            this.points = new WellPoint[gridDimension, gridDimension];
            for (var x = 0; x < gridDimension; x++)
            {
                for (var y = 0; y < gridDimension; y++)
                {
                    this.points[x, y] = new WellPoint(y + 1, x + 1, inside[x, y]);
                }
            }
        }

        /// <summary>Returns the points by column and row.</summary>
        public WellPoint[,] GetPoints()
        {
            return this.points;
        }
    }
}
