/*
 * Classifies a Rectangle of wells by shape and reads its corner cells as WellCoordinate values,
 * treating Width and Height as counts of wells.
 */
using System.Drawing;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Layout
{
    public static class RectangleExtensions
    {
        /// <summary>
        /// One column with more than one row. A 1x1 rectangle is a point instead, and a zero or
        /// negative size matches none of the four shape checks.
        /// </summary>
        public static bool IsVerticalVector(this Rectangle rectangle)
        {
            return rectangle.Width == 1 && rectangle.Height > 1;
        }

        public static bool IsHorizontalVector(this Rectangle rectangle)
        {
            return rectangle.Height == 1 && rectangle.Width > 1;

        }

        public static bool IsRectangle(this Rectangle rectangle)
        {
            return rectangle.Width > 1 && rectangle.Height > 1;
        }

        public static bool IsPoint(this Rectangle rectangle)
        {
            return rectangle.Width == 1 && rectangle.Height == 1;
        }

        public static WellCoordinate GetTopLeftCorner(this Rectangle rectangle)
        {
            return new WellCoordinate { X = rectangle.X, Y = rectangle.Y };
        }

        public static WellCoordinate GetBottomLeftCorner(this Rectangle rectangle)
        {
            // Bottom and Right are one past the last cell, hence the minus one: for X=2, Y=3,
            // Width=4, Height=5, Bottom is 8 and the corner is (2, 7).
            return new WellCoordinate { X = rectangle.X, Y = rectangle.Bottom - 1 };
        }

        public static WellCoordinate GetTopRightCorner(this Rectangle rectangle)
        {
            return new WellCoordinate { X = rectangle.Right - 1, Y = rectangle.Y };
        }
    }
}
