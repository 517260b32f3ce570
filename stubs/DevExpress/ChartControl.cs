// Stand-in for DevExpress.Xpf.Charts.ChartControl: a control that draws its titles and its XY diagram (axes, grid lines,
// line and point series read from each series' DataSource, point labels and a legend), with a crosshair and hit testing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// A chart.
    /// </summary>
    [ContentProperty("Diagram")]
    public class ChartControl : Control
    {
        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.Goldenrod, Brushes.MediumPurple, Brushes.Sienna };
        private readonly List<Tuple<Point, SeriesPoint, Series>> hits = new List<Tuple<Point, SeriesPoint, Series>>();
        private XYDiagram2D diagram;
        private Legend legend;
        private Rect plot;
        private Point? crosshair;
        private string crosshairText;

        /// <summary>
        /// Creates an empty chart.
        /// </summary>
        public ChartControl()
        {
            this.Titles = new TitleCollection();
            this.Titles.CollectionChanged += (s, e) => this.InvalidateVisual();
            this.CrosshairOptions = new CrosshairOptions();
        }

        /// <summary>Raised before the crosshair is drawn; handlers may rewrite or hide its labels.</summary>
        public event EventHandler<CustomDrawCrosshairEventArgs> CustomDrawCrosshair;

        /// <summary>The diagram drawn.</summary>
        public XYDiagram2D Diagram
        {
            get
            {
                return this.diagram;
            }

            set
            {
                this.RemoveLogicalChild(this.diagram);
                this.diagram = value;
                this.AddLogicalChild(value);
                this.InvalidateVisual();
            }
        }

        /// <summary>The legend; while it is set and not visible, no legend is drawn.</summary>
        public Legend Legend
        {
            get
            {
                return this.legend;
            }

            set
            {
                this.RemoveLogicalChild(this.legend);
                this.legend = value;
                this.AddLogicalChild(value);
                this.InvalidateVisual();
            }
        }

        /// <summary>The titles drawn above the diagram.</summary>
        public TitleCollection Titles { get; }

        /// <summary>Crosshair settings.</summary>
        public CrosshairOptions CrosshairOptions { get; set; }

        /// <summary>Whether the crosshair follows the mouse; null means yes.</summary>
        public bool? CrosshairEnabled { get; set; }

        /// <summary>The diagram and the legend.</summary>
        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { this.diagram, this.legend }.Where(c => c != null).GetEnumerator(); }
        }

        /// <summary>
        /// The series point drawn within 8 pixels of a point of the chart.
        /// </summary>
        public ChartHitInfo CalcHitInfo(Point point)
        {
            // This stub matches only the centres of points drawn in the last render, within 8
            // pixels, and fills only SeriesPoint. So a point never drawn (a hidden or unchecked
            // series, a non-positive value on a logarithmic axis, or any point before the first
            // render) is never found. DevExpress's CalcHitInfo tests the chart's rendered elements
            // instead, and its ChartHitInfo also reports the series.
            var hit = this.hits.Where(h => (h.Item1 - point).Length <= 8).OrderBy(h => (h.Item1 - point).Length).FirstOrDefault();
            return new ChartHitInfo { SeriesPoint = hit == null ? null : hit.Item2 };
        }

        internal static string Format(string pattern, SeriesPoint point, Series series)
        {
            return Regex.Replace(pattern ?? "{V}", @"\{([AVSH])(?::([^}]*))?\}", m =>
                m.Groups[1].Value == "A" ? point.Argument :
                m.Groups[1].Value == "S" ? (series == null ? null : series.DisplayName) :
                m.Groups[1].Value == "H" ? Convert.ToString(point.Hint, CultureInfo.CurrentCulture) :
                point.Value.ToString(m.Groups[2].Success ? m.Groups[2].Value : "G5", CultureInfo.CurrentCulture));
        }

        #region Mouse

        /// <summary>Moves the crosshair and the tool tip.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var at = e.GetPosition(this);
            this.crosshair = null;
            var elements = this.hits.Where(h => h.Item3.CrosshairEnabled != false).GroupBy(h => h.Item3)
                .Select(g => g.OrderBy(h => Math.Abs(h.Item1.X - at.X)).First())
                .Select(h => new CrosshairElement { Series = h.Item3, SeriesPoint = h.Item2, Visible = h.Item3.CrosshairLabelVisibility != false, LabelElement = new CrosshairLabelElement { Text = Format(h.Item3.CrosshairLabelPattern, h.Item2, h.Item3) } }).ToList();
            if (this.CrosshairEnabled != false && this.plot.Contains(at) && elements.Count > 0)
            {
                if (this.CustomDrawCrosshair != null)
                {
                    this.CustomDrawCrosshair(this, new CustomDrawCrosshairEventArgs { CrosshairElementGroups = new[] { new CrosshairElementGroup { CrosshairElements = elements } } });
                }

                this.crosshair = at;
                this.crosshairText = string.Join(Environment.NewLine, elements.Where(el => el.Visible).Select(el => el.LabelElement.Text));
            }

            var hit = this.hits.FirstOrDefault(h => h.Item2 == this.CalcHitInfo(at).SeriesPoint);
            this.ToolTip = hit != null && hit.Item3.ToolTipEnabled == true ? Format(hit.Item3.ToolTipPointPattern ?? "{S}: {A}, {V}", hit.Item2, hit.Item3) : null;
            this.InvalidateVisual();
        }

        /// <summary>Removes the crosshair.</summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.crosshair = null;
            this.InvalidateVisual();
        }

        #endregion

        #region Drawing

        /// <summary>Draws the titles, the diagram and the crosshair.</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = new Rect(this.Padding.Left, this.Padding.Top, Math.Max(0, this.ActualWidth - this.Padding.Left - this.Padding.Right), Math.Max(0, this.ActualHeight - this.Padding.Top - this.Padding.Bottom));
            drawingContext.DrawRectangle(this.Background ?? Brushes.Transparent, null, new Rect(this.RenderSize));
            this.hits.Clear();
            foreach (var title in this.Titles)
            {
                var text = this.Text(Convert.ToString(title.Content, CultureInfo.CurrentCulture), title.FontSize + 2, this.Foreground);
                drawingContext.DrawText(text, new Point(bounds.Left + ((bounds.Width - text.Width) / 2), bounds.Top));
                bounds.Y += text.Height + 4;
                bounds.Height = Math.Max(0, bounds.Height - text.Height - 4);
            }

            if (this.diagram == null || bounds.Width < 100 || bounds.Height < 80)
            {
                return;
            }

            this.plot = new Rect(bounds.Left + 64, bounds.Top + 10, bounds.Width - 74, bounds.Height - 56);
            var series = this.diagram.Series.Where(s => s.Visible && (s.CheckedInLegend || !s.CheckableInLegend)).ToList();
            var points = series.Select(s => s.Points()).ToList();
            var scaleX = new Scale(this.diagram.AxisX, points.SelectMany(p => p).Select(p => p.X), this.plot.Left, this.plot.Width);
            var scaleY = new Scale(this.diagram.AxisY, points.SelectMany(p => p).Select(p => p.Value), this.plot.Bottom, -this.plot.Height);
            this.DrawAxis(drawingContext, this.diagram.AxisX, scaleX, true, this.diagram.AxisXLabel);
            this.DrawAxis(drawingContext, this.diagram.AxisY, scaleY, false, this.diagram.AxisYLabel);
            drawingContext.PushClip(new RectangleGeometry(new Rect(this.plot.Left - 6, this.plot.Top - 6, this.plot.Width + 12, this.plot.Height + 12)));
            for (var i = 0; i < series.Count; i++)
            {
                var s = series[i];
                var brush = (Brush)s.Brush ?? Palette[i % Palette.Length];
                var shown = points[i].Where(p => scaleX.Valid(p.X) && scaleY.Valid(p.Value)).Select(p => Tuple.Create(new Point(scaleX.ToPixel(p.X), scaleY.ToPixel(p.Value)), p, s)).ToList();
                var line = s as LineSeries2D;
                if (line != null && shown.Count > 1)
                {
                    var geometry = new StreamGeometry();
                    using (var context = geometry.Open())
                    {
                        context.BeginFigure(shown[0].Item1, false, false);
                        context.PolyLineTo(shown.Skip(1).Select(p => p.Item1).ToList(), true, true);
                    }

                    drawingContext.DrawGeometry(null, new Pen(brush, line.LineStyle == null ? 2 : line.LineStyle.Thickness), geometry);
                }

                for (var j = 0; j < shown.Count; j++)
                {
                    var marker = (MarkerSeries2D)s;
                    if ((line == null || line.MarkerVisible) && marker.MarkerModel != null)
                    {
                        marker.MarkerModel.Draw(drawingContext, s.ColorEach ? Palette[j % Palette.Length] : brush, shown[j].Item1, marker.MarkerSize);
                    }

                    if (s.LabelsVisibility)
                    {
                        drawingContext.DrawText(this.Text(Format(s.Label == null ? null : s.Label.TextPattern, shown[j].Item2, s), 10, brush), shown[j].Item1 + new Vector(4, -16));
                    }
                }

                this.hits.AddRange(shown);
            }

            drawingContext.Pop();
            this.DrawLegend(drawingContext, series);
            this.DrawCrosshair(drawingContext);
        }

        private FormattedText Text(string text, double size, Brush brush)
        {
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), size, brush ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        private void DrawAxis(DrawingContext drawingContext, Axis2D axis, Scale scale, bool horizontal, XYAxisLabel2D labelStyle)
        {
            if (axis == null || !axis.Visible)
            {
                return;
            }

            var ticks = scale.Ticks();
            var minor = ticks.Zip(ticks.Skip(1), (a, b) => Enumerable.Range(1, Math.Max(0, axis.MinorCount - 1)).Select(k => a + ((b - a) * k / axis.MinorCount))).SelectMany(m => m).ToList();
            var edge = horizontal ? this.plot.Bottom : this.plot.Left;
            var outward = horizontal ? 1 : -1;
            Func<double, double, Point> at = (along, across) => horizontal ? new Point(along, across) : new Point(across, along);
            Action<Pen, double, double, double> line = (pen, t, from, to) => drawingContext.DrawLine(pen, at(scale.ToPixelT(t), from), at(scale.ToPixelT(t), to));
            double start = horizontal ? this.plot.Top : this.plot.Left, end = horizontal ? this.plot.Bottom : this.plot.Right;
            for (var i = 0; axis.InterlacedBrush != null && i + 1 < ticks.Count; i += 2)
            {
                drawingContext.DrawRectangle(axis.InterlacedBrush, null, new Rect(at(scale.ToPixelT(ticks[i]), start), at(scale.ToPixelT(ticks[i + 1]), end)));
            }

            foreach (var t in axis.GridLinesMinorVisible ? minor : new List<double>())
            {
                line(new Pen(axis.GridLinesMinorBrush ?? Brushes.WhiteSmoke, axis.GridLinesMinorLineStyle == null ? 1 : axis.GridLinesMinorLineStyle.Thickness), t, start, end);
            }

            foreach (var t in axis.GridLinesVisible ? ticks : new List<double>())
            {
                line(new Pen(axis.GridLinesBrush ?? Brushes.Gainsboro, axis.GridLinesLineStyle == null ? 1 : axis.GridLinesLineStyle.Thickness), t, start, end);
            }

            var brush = (Brush)axis.Brush ?? Brushes.Gray;
            drawingContext.DrawLine(new Pen(brush, axis.Thickness), at(scale.Start, edge), at(scale.Start + scale.Length, edge));
            var cross = axis.TickmarksCrossAxis ? 1 : 0;
            foreach (var t in axis.TickmarksMinorVisible ? minor : new List<double>())
            {
                line(new Pen(brush, axis.TickmarksMinorThickness), t, edge - (cross * outward * axis.TickmarksMinorLength), edge + (outward * axis.TickmarksMinorLength));
            }

            var size = labelStyle == null ? 11 : labelStyle.FontSize;
            var extent = 0.0;
            foreach (var t in ticks)
            {
                if (axis.TickmarksVisible)
                {
                    line(new Pen(brush, axis.TickmarksThickness), t, edge - (cross * outward * axis.TickmarksLength), edge + (outward * axis.TickmarksLength));
                }

                var text = this.Text(Format(axis.Label == null ? null : axis.Label.TextPattern, new SeriesPoint { Value = scale.Value(t) }, null), size, this.Foreground);
                var anchor = at(scale.ToPixelT(t), edge + (outward * (axis.TickmarksLength + 2)));
                var offset = horizontal ? new Vector(-text.Width / 2, 0) : new Vector(-text.Width, -text.Height / 2);
                drawingContext.PushTransform(new RotateTransform(labelStyle == null ? 0 : labelStyle.TextOrientation, anchor.X, anchor.Y));
                drawingContext.DrawText(text, anchor + offset);
                drawingContext.Pop();
                extent = Math.Max(extent, horizontal ? text.Height : text.Width);
            }

            var title = this.Text(Convert.ToString(axis.Title is ContentControl ? ((ContentControl)axis.Title).Content : axis.Title, CultureInfo.CurrentCulture), 12, this.Foreground);
            var middle = at(scale.Start + (scale.Length / 2), edge + (outward * (axis.TickmarksLength + extent + 4)));
            drawingContext.PushTransform(new RotateTransform(horizontal ? 0 : -90, middle.X, middle.Y));
            drawingContext.DrawText(title, middle + new Vector(-title.Width / 2, horizontal ? 0 : -title.Height));
            drawingContext.Pop();
        }

        private void DrawLegend(DrawingContext drawingContext, IList<Series> series)
        {
            // When no Legend is assigned, this stub still draws a legend for every series with
            // ShowInLegend set and a display name. In DevExpress, a legend appears only when a
            // Legend is assigned to the chart.
            if (this.legend != null && this.legend.Visibility != Visibility.Visible)
            {
                return;
            }

            var y = this.plot.Top + 4;
            for (var i = 0; i < series.Count; i++)
            {
                var s = series[i];
                if (s.ShowInLegend && !string.IsNullOrEmpty(s.DisplayName))
                {
                    var text = this.Text(Format(s.LegendTextPattern ?? "{S}", new SeriesPoint(), s), 11, this.Foreground);
                    var x = this.plot.Right - text.Width - 4;
                    drawingContext.DrawRectangle((Brush)s.Brush ?? Palette[i % Palette.Length], null, new Rect(x - 14, y + ((text.Height - 10) / 2), 10, 10));
                    drawingContext.DrawText(text, new Point(x, y));
                    y += text.Height + 2;
                }
            }
        }

        private void DrawCrosshair(DrawingContext drawingContext)
        {
            if (this.crosshair == null || string.IsNullOrEmpty(this.crosshairText))
            {
                return;
            }

            var at = this.crosshair.Value;
            drawingContext.DrawLine(new Pen(Brushes.DimGray, 1) { DashStyle = DashStyles.Dash }, new Point(at.X, this.plot.Top), new Point(at.X, this.plot.Bottom));
            var options = this.CrosshairOptions ?? new CrosshairOptions();
            var text = this.Text(this.crosshairText, options.CommonLabelFontSize, Brushes.Black);
            var corner = options.CrosshairLabelPosition == CrosshairLabelPosition.OutOfWorkArea
                ? new Point(Math.Min(at.X + 8, this.plot.Right - text.Width), this.plot.Top)
                : new Point(Math.Min(at.X + 12, this.ActualWidth - text.Width - 8), Math.Max(0, at.Y - text.Height - 12));
            drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.DimGray, 1), new Rect(corner.X - 4, corner.Y - 2, text.Width + 8, text.Height + 4));
            drawingContext.DrawText(text, corner);
        }

        #endregion

        /// <summary>
        /// Maps an axis's values (or their logarithms) onto pixels.
        /// </summary>
        private sealed class Scale
        {
            private readonly bool log, reverse;
            private readonly double logBase, min, max;

            internal Scale(Axis2D axis, IEnumerable<double> values, double start, double length)
            {
                this.log = axis != null && axis.Logarithmic;
                this.logBase = axis != null && axis.LogarithmicBase > 1 ? axis.LogarithmicBase : 10;
                this.reverse = axis != null && axis.Reverse;
                this.Start = start;
                this.Length = length;
                var shown = values.Where(this.Valid).Select(this.Transform).ToList();
                var range = axis == null ? null : axis.VisualRange;
                this.min = shown.Count > 0 ? shown.Min() : 0;
                this.max = shown.Count > 0 ? shown.Max() : 1;
                var pad = (this.max - this.min) * 0.05;
                this.min = range != null && range.MinValue.HasValue && this.Valid(range.MinValue.Value) ? this.Transform(range.MinValue.Value) : this.min - pad;
                this.max = range != null && range.MaxValue.HasValue && this.Valid(range.MaxValue.Value) ? this.Transform(range.MaxValue.Value) : this.max + pad;
                if (this.max <= this.min)
                {
                    this.min -= 1;
                    this.max += 1;
                }
            }

            internal double Start { get; private set; }

            internal double Length { get; private set; }

            internal bool Valid(double value)
            {
                return !this.log || value > 0;
            }

            internal double ToPixel(double value)
            {
                return this.ToPixelT(this.Transform(value));
            }

            internal double ToPixelT(double t)
            {
                var f = (t - this.min) / (this.max - this.min);
                return this.Start + ((this.reverse ? 1 - f : f) * this.Length);
            }

            internal double Value(double t)
            {
                return this.log ? Math.Pow(this.logBase, t) : t;
            }

            internal IList<double> Ticks()
            {
                var raw = (this.max - this.min) / 5;
                var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
                var n = raw / magnitude;
                var step = (n < 1.5 ? 1 : n < 3 ? 2 : n < 7 ? 5 : 10) * magnitude;
                var ticks = new List<double>();
                for (var k = Math.Ceiling(this.min / step); k * step <= this.max + (step * 1e-9); k++)
                {
                    ticks.Add(k * step);
                }

                return ticks;
            }

            private double Transform(double value)
            {
                return this.log ? Math.Log(value, this.logBase) : value;
            }
        }
    }
}
