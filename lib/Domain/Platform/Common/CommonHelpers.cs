using System;
using System.Text;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Helpers of well addresses and measurement point grids.
    /// </summary>
    public static class CommonHelpers
    {
        /// <summary>
        /// Returns the address of a well, e.g. row 0, column 0 → "A1", row 26 → "AA".
        /// </summary>
        /// <param name="row">The row (0-based).</param>
        /// <param name="rowCount">The number of rows of the plate.</param>
        /// <param name="column">The column (0-based).</param>
        public static string GetWellAddress(this int row, int rowCount, int column)
        {
            if (row < 0 || row >= rowCount)
            {
                throw new ArgumentOutOfRangeException("row");
            }

            var letters = new StringBuilder();
            for (var n = row + 1; n > 0; n = (n - 1) / 26)
            {
                letters.Insert(0, (char)('A' + ((n - 1) % 26)));
            }

            return letters.ToString() + (column + 1);
        }

        /// <summary>
        /// Returns a square grid of the given size where the points that lie inside the round well are selected.
        /// </summary>
        public static bool[,] CreateAllPointsInsideWellSelected(int diameterPointCount)
        {
            var grid = new bool[diameterPointCount, diameterPointCount];
            var radius = diameterPointCount / 2.0;
            for (var x = 0; x < diameterPointCount; x++)
            {
                for (var y = 0; y < diameterPointCount; y++)
                {
                    var dx = x + 0.5 - radius;
                    var dy = y + 0.5 - radius;
                    grid[x, y] = (dx * dx) + (dy * dy) <= radius * radius;
                }
            }

            return grid;
        }
    }
}
