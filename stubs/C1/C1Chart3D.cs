// Stand-in for ComponentOne's C1.WPF.C1Chart3D (C1Chart3D, Axis3D): a control that draws the chart's unit box in
// oblique projection with its axis titles and maps screen points back onto the box's floor.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace C1.WPF.C1Chart3D
{
    /// <summary>
    /// A 3-D chart box: X runs right, Y runs into the depth, Z runs up; each axis spans 0 to 1.
    /// </summary>
    public class C1Chart3D : Control
    {
        /// <summary>
        /// Creates the chart with its three axes.
        /// </summary>
        public C1Chart3D()
        {
            this.AxisX = new Axis3D(this);
            this.AxisY = new Axis3D(this);
            this.AxisZ = new Axis3D(this);
        }

        /// <summary>
        /// The horizontal axis.
        /// </summary>
        public Axis3D AxisX { get; private set; }

        /// <summary>
        /// The depth axis.
        /// </summary>
        public Axis3D AxisY { get; private set; }

        /// <summary>
        /// The vertical axis.
        /// </summary>
        public Axis3D AxisZ { get; private set; }

        private Point Origin
        {
            get { return new Point(this.ActualWidth * 0.1, this.ActualHeight * 0.9); }
        }

        private Vector UnitX
        {
            get { return new Vector(this.ActualWidth * 0.55, 0); }
        }

        private Vector UnitY
        {
            get { return new Vector(this.ActualWidth * 0.3, -this.ActualHeight * 0.25); }
        }

        private Vector UnitZ
        {
            get { return new Vector(0, -this.ActualHeight * 0.55); }
        }

        /// <summary>
        /// The data point on the box's floor (Z = 0) under a screen point, or null when the point is off the floor.
        /// </summary>
        public Point3D? PointToData(Point point)
        {
            Vector d = point - this.Origin, ux = this.UnitX, uy = this.UnitY;
            var det = (ux.X * uy.Y) - (ux.Y * uy.X);
            if (det == 0)
            {
                return null;
            }

            var x = ((d.X * uy.Y) - (d.Y * uy.X)) / det;
            var y = ((ux.X * d.Y) - (ux.Y * d.X)) / det;
            if (x < 0 || x > 1 || y < 0 || y > 1)
            {
                return null;
            }

            return new Point3D(x, y, 0);
        }

        /// <summary>
        /// Draws the box edges and the axis titles.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.ActualWidth <= 0 || this.ActualHeight <= 0)
            {
                return;
            }

            drawingContext.DrawRectangle(this.Background ?? Brushes.Transparent, null, new Rect(this.RenderSize));
            var pen = new Pen(this.Foreground ?? Brushes.Black, 1);
            Point o = this.Origin;
            Vector ux = this.UnitX, uy = this.UnitY, uz = this.UnitZ;
            Vector[] floor = { new Vector(), ux, ux + uy, uy };
            for (var i = 0; i < 4; i++)
            {
                drawingContext.DrawLine(pen, o + floor[i], o + floor[(i + 1) % 4]);
                drawingContext.DrawLine(pen, o + floor[i] + uz, o + floor[(i + 1) % 4] + uz);
                drawingContext.DrawLine(pen, o + floor[i], o + floor[i] + uz);
            }

            this.DrawTitle(drawingContext, this.AxisX, o + (ux / 2) + new Vector(0, 4));
            this.DrawTitle(drawingContext, this.AxisY, o + ux + (uy / 2) + new Vector(6, 0));
            this.DrawTitle(drawingContext, this.AxisZ, o + (uz / 2) - new Vector(this.ActualWidth * 0.09, 0));
        }

        private void DrawTitle(DrawingContext drawingContext, Axis3D axis, Point at)
        {
            if (!string.IsNullOrEmpty(axis.Title))
            {
                drawingContext.DrawText(
                    new FormattedText(axis.Title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, this.Foreground ?? Brushes.Black),
                    at);
            }
        }
    }

    /// <summary>
    /// One axis of a <see cref="C1Chart3D"/>.
    /// </summary>
    public class Axis3D
    {
        private readonly C1Chart3D chart;
        private string title;

        internal Axis3D(C1Chart3D chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// The axis caption; setting it redraws the chart.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
                this.chart.InvalidateVisual();
            }
        }
    }
}
