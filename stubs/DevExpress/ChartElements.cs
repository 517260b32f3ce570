// Stand-in for the DevExpress.Xpf.Charts elements that the module uses: the XY diagram, axes, series, points, titles,
// legend, markers, crosshair and hit-test types and their enums. ChartControl draws them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Data;

namespace DevExpress.Xpf.Charts
{
    #region Enums

    /// <summary>When series animation starts.</summary>
    public enum AnimationAutoStartMode
    {
        /// <summary>Once, when shown.</summary>
        PlayOnce
    }

    /// <summary>How data filters combine.</summary>
    public enum ConjunctionTypes
    {
        /// <summary>All must match.</summary>
        And
    }

    /// <summary>How arguments or values are read.</summary>
    public enum ScaleType
    {
        /// <summary>Numbers where the data are numbers, else the item's position.</summary>
        Auto,

        /// <summary>Numbers only; other items are skipped.</summary>
        Numerical
    }

    /// <summary>The side an axis is drawn on.</summary>
    public enum AxisAlignment
    {
        /// <summary>Bottom or left.</summary>
        Near
    }

    /// <summary>Where the crosshair label is drawn.</summary>
    public enum CrosshairLabelPosition
    {
        /// <summary>Beside the cursor.</summary>
        FollowCursor,

        /// <summary>Above the diagram.</summary>
        OutOfWorkArea
    }

    #endregion

    #region Styles and options

    /// <summary>A series point marker shape.</summary>
    public abstract class Marker2DModel
    {
        internal abstract void Draw(DrawingContext drawingContext, Brush brush, Point center, double size);
    }

    /// <summary>A round marker.</summary>
    public class CircleMarker2DModel : Marker2DModel
    {
        internal override void Draw(DrawingContext drawingContext, Brush brush, Point center, double size)
        {
            drawingContext.DrawEllipse(brush, null, center, size / 2, size / 2);
        }
    }

    /// <summary>A point animation (this chart draws without animation).</summary>
    public abstract class Marker2DAnimationBase
    {
    }

    /// <summary>A line animation (this chart draws without animation).</summary>
    public abstract class Line2DAnimationBase
    {
    }

    /// <summary>A line's style.</summary>
    public class LineStyle
    {
        /// <summary>Creates a 1-pixel style.</summary>
        public LineStyle()
        {
            this.Thickness = 1;
        }

        /// <summary>The thickness in pixels.</summary>
        public int Thickness { get; set; }
    }

    /// <summary>Point labels of a series.</summary>
    public class SeriesLabel
    {
        /// <summary>The label pattern ({A} argument, {V} or {V:format} value, {S} series name).</summary>
        public string TextPattern { get; set; }
    }

    /// <summary>Tick labels of an axis.</summary>
    public class AxisLabel
    {
        /// <summary>The label pattern ({V} or {V:format}).</summary>
        public string TextPattern { get; set; }
    }

    /// <summary>Style of an axis's tick labels.</summary>
    public class XYAxisLabel2D : TextBlock
    {
        /// <summary>The labels' rotation in degrees.</summary>
        public double TextOrientation { get; set; }
    }

    /// <summary>Scroll bar options (this chart does not scroll).</summary>
    public class ScrollBarOptions : FrameworkElement
    {
    }

    /// <summary>An axis range.</summary>
    public class Range
    {
        /// <summary>The smallest shown value, or null for the data's.</summary>
        public double? MinValue { get; set; }

        /// <summary>The largest shown value, or null for the data's.</summary>
        public double? MaxValue { get; set; }
    }

    /// <summary>A chart title.</summary>
    public class Title : ContentControl
    {
    }

    /// <summary>The chart's legend: the series names and colours, drawn while the legend is visible.</summary>
    public class Legend : ChartElement
    {
        static Legend()
        {
            VisibilityProperty.OverrideMetadata(typeof(Legend), new FrameworkPropertyMetadata(Visibility.Visible, Redraw));
        }
    }

    /// <summary>Chart titles.</summary>
    public class TitleCollection : ObservableCollection<Title>
    {
        /// <summary>Adds several titles.</summary>
        public void AddRange(IEnumerable<Title> titles)
        {
            foreach (var title in titles.ToList())
            {
                this.Add(title);
            }
        }
    }

    /// <summary>Crosshair settings.</summary>
    public class CrosshairOptions
    {
        /// <summary>Creates the default settings.</summary>
        public CrosshairOptions()
        {
            this.CommonLabelFontSize = 12;
        }

        /// <summary>Where the label is drawn.</summary>
        public CrosshairLabelPosition CrosshairLabelPosition { get; set; }

        /// <summary>The label's font size.</summary>
        public double CommonLabelFontSize { get; set; }
    }

    #endregion

    #region Diagram and axes

    /// <summary>
    /// A chart part that redraws its chart when it changes.
    /// </summary>
    public abstract class ChartElement : FrameworkElement
    {
        /// <summary>Redraws the chart this element belongs to.</summary>
        protected static void Redraw(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            var parent = element as FrameworkElement;
            while (parent != null && !(parent is ChartControl))
            {
                parent = parent.Parent as FrameworkElement;
            }

            if (parent != null)
            {
                parent.InvalidateVisual();
            }
        }
    }

    /// <summary>A two-dimensional diagram with an X and a Y axis and its series.</summary>
    public class XYDiagram2D : ChartElement
    {
        private readonly List<FrameworkElement> children = new List<FrameworkElement>();
        private AxisX2D axisX;
        private AxisY2D axisY;
        private DataTemplate seriesItemTemplate;

        /// <summary>Creates a diagram with default axes.</summary>
        public XYDiagram2D()
        {
            this.Series = new ObservableCollection<Series>();
            this.Series.CollectionChanged += (s, e) => this.Adopt();
            this.AxisX = new AxisX2D();
            this.AxisY = new AxisY2D();
        }

        /// <summary>The horizontal axis.</summary>
        public AxisX2D AxisX
        {
            get { return this.axisX; }
            set { this.axisX = value; this.Adopt(); }
        }

        /// <summary>The vertical axis.</summary>
        public AxisY2D AxisY
        {
            get { return this.axisY; }
            set { this.axisY = value; this.Adopt(); }
        }

        /// <summary>Identifies <see cref="SeriesItemsSource"/>.</summary>
        public static readonly DependencyProperty SeriesItemsSourceProperty = DependencyProperty.Register("SeriesItemsSource", typeof(IEnumerable), typeof(XYDiagram2D), new PropertyMetadata(null, OnSeriesItemsSourceChanged));

        /// <summary>The series drawn.</summary>
        public ObservableCollection<Series> Series { get; }

        /// <summary>The items of which <see cref="SeriesItemTemplate"/> makes one series each, in place of <see cref="Series"/>, again whenever they change.</summary>
        public IEnumerable SeriesItemsSource
        {
            get { return (IEnumerable)this.GetValue(SeriesItemsSourceProperty); }
            set { this.SetValue(SeriesItemsSourceProperty, value); }
        }

        /// <summary>The template whose root is the series made for an item of <see cref="SeriesItemsSource"/>.</summary>
        public DataTemplate SeriesItemTemplate
        {
            get { return this.seriesItemTemplate; }
            set { this.seriesItemTemplate = value; this.MakeSeries(); }
        }

        /// <summary>The style of the X axis's tick labels.</summary>
        public XYAxisLabel2D AxisXLabel { get; set; }

        /// <summary>The style of the Y axis's tick labels.</summary>
        public XYAxisLabel2D AxisYLabel { get; set; }

        /// <summary>Scroll bar options of the Y axis.</summary>
        public ScrollBarOptions AxisYScrollBarOptions { get; set; }

        /// <summary>The axes and series.</summary>
        protected override IEnumerator LogicalChildren
        {
            get { return this.children.GetEnumerator(); }
        }

        private static void OnSeriesItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var diagram = (XYDiagram2D)d;
            CollectionHook.Move(e, diagram.OnSeriesItemsChanged);
            diagram.MakeSeries();
        }

        private void OnSeriesItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.MakeSeries();
        }

        private void MakeSeries()
        {
            this.Series.Clear();
            if (this.SeriesItemsSource == null || this.seriesItemTemplate == null)
            {
                return;
            }

            foreach (var item in this.SeriesItemsSource)
            {
                var series = (Series)this.seriesItemTemplate.LoadContent();
                series.DataContext = item;
                this.Series.Add(series);
            }
        }

        private void Adopt()
        {
            foreach (var child in this.children)
            {
                this.RemoveLogicalChild(child);
            }

            this.children.Clear();
            this.children.AddRange(new FrameworkElement[] { this.axisX, this.axisY }.Concat(this.Series).Where(c => c != null));
            foreach (var child in this.children)
            {
                this.AddLogicalChild(child);
            }

            Redraw(this, default(DependencyPropertyChangedEventArgs));
        }
    }

    /// <summary>An axis: its scale, line, tick marks, labels, grid lines and title.</summary>
    public abstract class Axis2D : ChartElement
    {
        /// <summary>The axis caption.</summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Axis2D), new PropertyMetadata(null, Redraw));

        /// <summary>Whether the scale is logarithmic.</summary>
        public static readonly DependencyProperty LogarithmicProperty = DependencyProperty.Register("Logarithmic", typeof(bool), typeof(Axis2D), new PropertyMetadata(false, Redraw));

        /// <summary>The shown range.</summary>
        public static readonly DependencyProperty VisualRangeProperty = DependencyProperty.Register("VisualRange", typeof(Range), typeof(Axis2D), new PropertyMetadata(null, Redraw));

        /// <summary>Whether the axis is drawn.</summary>
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(Axis2D), new PropertyMetadata(true, Redraw));

        /// <summary>Creates an axis with default tick marks.</summary>
        protected Axis2D()
        {
            this.Thickness = this.TickmarksThickness = this.TickmarksMinorThickness = 1;
            this.TickmarksLength = 5;
            this.TickmarksMinorLength = 2;
            this.TickmarksVisible = true;
            this.LogarithmicBase = 10;
            this.MinorCount = 2;
            this.Label = new AxisLabel();
        }

        /// <summary>The axis caption.</summary>
        public object Title
        {
            get { return this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>Whether the scale is logarithmic.</summary>
        public bool Logarithmic
        {
            get { return (bool)this.GetValue(LogarithmicProperty); }
            set { this.SetValue(LogarithmicProperty, value); }
        }

        /// <summary>The shown range.</summary>
        public Range VisualRange
        {
            get { return (Range)this.GetValue(VisualRangeProperty); }
            set { this.SetValue(VisualRangeProperty, value); }
        }

        /// <summary>Whether the axis is drawn.</summary>
        public bool Visible
        {
            get { return (bool)this.GetValue(VisibleProperty); }
            set { this.SetValue(VisibleProperty, value); }
        }

        /// <summary>The logarithm base.</summary>
        public double LogarithmicBase { get; set; }

        /// <summary>The side the axis is drawn on (bottom or left).</summary>
        public AxisAlignment Alignment { get; set; }

        /// <summary>Whether values run backwards.</summary>
        public bool Reverse { get; set; }

        /// <summary>The axis line brush.</summary>
        public SolidColorBrush Brush { get; set; }

        /// <summary>The axis line thickness.</summary>
        public int Thickness { get; set; }

        /// <summary>The tick labels.</summary>
        public AxisLabel Label { get; set; }

        /// <summary>Crosshair axis label options (this chart labels the crosshair only).</summary>
        public object CrosshairAxisLabelOptions { get; set; }

        /// <summary>Crosshair axis label template (this chart labels the crosshair only).</summary>
        public DataTemplate CrosshairLabelTemplate { get; set; }

        /// <summary>Whether major tick marks are drawn.</summary>
        public bool TickmarksVisible { get; set; }

        /// <summary>Whether tick marks cross the axis line.</summary>
        public bool TickmarksCrossAxis { get; set; }

        /// <summary>Major tick mark length.</summary>
        public int TickmarksLength { get; set; }

        /// <summary>Major tick mark thickness.</summary>
        public int TickmarksThickness { get; set; }

        /// <summary>Whether minor tick marks are drawn.</summary>
        public bool TickmarksMinorVisible { get; set; }

        /// <summary>Minor tick mark length.</summary>
        public int TickmarksMinorLength { get; set; }

        /// <summary>Minor tick mark thickness.</summary>
        public int TickmarksMinorThickness { get; set; }

        /// <summary>Minor divisions between major ticks.</summary>
        public int MinorCount { get; set; }

        /// <summary>Whether major grid lines are drawn.</summary>
        public bool GridLinesVisible { get; set; }

        /// <summary>Major grid line brush.</summary>
        public Brush GridLinesBrush { get; set; }

        /// <summary>Major grid line style.</summary>
        public LineStyle GridLinesLineStyle { get; set; }

        /// <summary>Whether minor grid lines are drawn.</summary>
        public bool GridLinesMinorVisible { get; set; }

        /// <summary>Minor grid line brush.</summary>
        public Brush GridLinesMinorBrush { get; set; }

        /// <summary>Minor grid line style.</summary>
        public LineStyle GridLinesMinorLineStyle { get; set; }

        /// <summary>Fill of every other band between major ticks.</summary>
        public Brush InterlacedBrush { get; set; }
    }

    /// <summary>The horizontal axis.</summary>
    public class AxisX2D : Axis2D
    {
    }

    /// <summary>The vertical axis.</summary>
    public class AxisY2D : Axis2D
    {
        /// <summary>Creates the axis with grid lines.</summary>
        public AxisY2D()
        {
            this.GridLinesVisible = true;
        }
    }

    #endregion

    #region Series

    /// <summary>A series: the points read from DataSource by ArgumentDataMember and ValueDataMember.</summary>
    public abstract class Series : ChartElement
    {
        /// <summary>Whether the series is drawn.</summary>
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(Series), new PropertyMetadata(true, Redraw));

        /// <summary>The items plotted.</summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(Series), new PropertyMetadata(null, OnDataSourceChanged));

        /// <summary>The name in the legend and labels.</summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(Series), new PropertyMetadata(null, Redraw));

        /// <summary>Creates a series shown in the legend.</summary>
        protected Series()
        {
            this.ShowInLegend = true;
            this.CrosshairLabelPattern = "{A}: {V}";
        }

        /// <summary>Whether the series is drawn.</summary>
        public bool Visible
        {
            get { return (bool)this.GetValue(VisibleProperty); }
            set { this.SetValue(VisibleProperty, value); }
        }

        /// <summary>The items plotted.</summary>
        public object DataSource
        {
            get { return this.GetValue(DataSourceProperty); }
            set { this.SetValue(DataSourceProperty, value); }
        }

        /// <summary>The member holding each item's argument.</summary>
        public string ArgumentDataMember { get; set; }

        /// <summary>The member holding each item's value.</summary>
        public string ValueDataMember { get; set; }

        /// <summary>How arguments are read.</summary>
        public ScaleType ArgumentScaleType { get; set; }

        /// <summary>How values are read (always as numbers).</summary>
        public ScaleType ValueScaleType { get; set; }

        /// <summary>The series colour; null takes a palette colour.</summary>
        public SolidColorBrush Brush { get; set; }

        /// <summary>Whether every point takes its own palette colour.</summary>
        public bool ColorEach { get; set; }

        /// <summary>The name in the legend and labels.</summary>
        public string DisplayName
        {
            get { return (string)this.GetValue(DisplayNameProperty); }
            set { this.SetValue(DisplayNameProperty, value); }
        }

        /// <summary>Whether the series is listed in the legend.</summary>
        public bool ShowInLegend { get; set; }

        /// <summary>The legend text pattern ({S} series name).</summary>
        public string LegendTextPattern { get; set; }

        /// <summary>Legend marker template (the legend draws a square).</summary>
        public DataTemplate LegendMarkerTemplate { get; set; }

        /// <summary>Whether the legend entry has a check box.</summary>
        public bool CheckableInLegend { get; set; }

        /// <summary>With CheckableInLegend, whether the series is drawn.</summary>
        public bool CheckedInLegend { get; set; }

        /// <summary>Point labels.</summary>
        public SeriesLabel Label { get; set; }

        /// <summary>Whether point labels are drawn.</summary>
        public bool LabelsVisibility { get; set; }

        /// <summary>Whether the crosshair picks this series; null means yes.</summary>
        public bool? CrosshairEnabled { get; set; }

        /// <summary>The crosshair label pattern ({A}, {V}, {S}).</summary>
        public string CrosshairLabelPattern { get; set; }

        /// <summary>Crosshair label template (the crosshair draws text).</summary>
        public DataTemplate CrosshairLabelTemplate { get; set; }

        /// <summary>Whether the crosshair label is drawn; null means yes.</summary>
        public bool? CrosshairLabelVisibility { get; set; }

        /// <summary>Animation start (this chart draws without animation).</summary>
        public AnimationAutoStartMode AnimationAutoStartMode { get; set; }

        /// <summary>How data filters combine (this chart has no filters).</summary>
        public ConjunctionTypes DataFiltersConjunctionMode { get; set; }

        /// <summary>Whether hovering a point shows a tool tip; null means no.</summary>
        public bool? ToolTipEnabled { get; set; }

        /// <summary>A hint added to tool tips.</summary>
        public object ToolTipHint { get; set; }

        /// <summary>The member holding each item's tool tip hint.</summary>
        public string ToolTipHintDataMember { get; set; }

        /// <summary>The tool tip pattern ({A}, {V}, {S}).</summary>
        public string ToolTipPointPattern { get; set; }

        /// <summary>Point tool tip template (tool tips show text).</summary>
        public DataTemplate ToolTipPointTemplate { get; set; }

        /// <summary>Series tool tip pattern.</summary>
        public string ToolTipSeriesPattern { get; set; }

        /// <summary>Series tool tip template (tool tips show text).</summary>
        public DataTemplate ToolTipSeriesTemplate { get; set; }

        internal IList<SeriesPoint> Points()
        {
            var points = new List<SeriesPoint>();
            var source = this.DataSource as IEnumerable;
            var index = 0;
            foreach (var item in source is string || source == null ? new object[0] : source)
            {
                var argument = Members.Get(item, this.ArgumentDataMember);
                double x, y;
                var hasX = ToDouble(argument, out x);
                if (!hasX && this.ArgumentScaleType == ScaleType.Auto)
                {
                    x = index;
                    hasX = true;
                }

                if (hasX && ToDouble(Members.Get(item, this.ValueDataMember), out y))
                {
                    points.Add(new SeriesPoint { Argument = Convert.ToString(argument, CultureInfo.CurrentCulture), Value = y, X = x, Tag = item, Hint = Members.Get(item, this.ToolTipHintDataMember) ?? this.ToolTipHint });
                }

                index++;
            }

            return points;
        }

        private static bool ToDouble(object value, out double result)
        {
            result = double.NaN;
            try
            {
                result = value is IConvertible ? Convert.ToDouble(value, CultureInfo.CurrentCulture) : double.NaN;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
            }

            return !double.IsNaN(result) && !double.IsInfinity(result);
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CollectionHook.Move(e, ((Series)d).OnItemsChanged);
            Redraw(d, e);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw(this, default(DependencyPropertyChangedEventArgs));
        }
    }

    /// <summary>A series drawn with markers.</summary>
    public abstract class MarkerSeries2D : Series
    {
        /// <summary>Creates the series with 10-pixel circles.</summary>
        protected MarkerSeries2D()
        {
            this.MarkerSize = 10;
            this.MarkerModel = new CircleMarker2DModel();
        }

        /// <summary>The marker size in pixels.</summary>
        public int MarkerSize { get; set; }

        /// <summary>The marker shape.</summary>
        public Marker2DModel MarkerModel { get; set; }

        /// <summary>Point animation (this chart draws without animation).</summary>
        public Marker2DAnimationBase PointAnimation { get; set; }
    }

    /// <summary>Points only.</summary>
    public class PointSeries2D : MarkerSeries2D
    {
    }

    /// <summary>Points joined by a line.</summary>
    public class LineSeries2D : MarkerSeries2D
    {
        /// <summary>Creates a 2-pixel line without markers.</summary>
        public LineSeries2D()
        {
            this.LineStyle = new LineStyle { Thickness = 2 };
        }

        /// <summary>Whether markers are drawn on the line.</summary>
        public bool MarkerVisible { get; set; }

        /// <summary>The line's style.</summary>
        public LineStyle LineStyle { get; set; }

        /// <summary>Line animation (this chart draws without animation).</summary>
        public Line2DAnimationBase SeriesAnimation { get; set; }
    }

    /// <summary>A plotted point.</summary>
    public class SeriesPoint
    {
        /// <summary>The argument as text.</summary>
        public string Argument { get; set; }

        /// <summary>The value.</summary>
        public double Value { get; set; }

        /// <summary>The data item the point was read from.</summary>
        public object Tag { get; set; }

        internal double X { get; set; }

        internal object Hint { get; set; }
    }

    #endregion

    #region Crosshair and hit test

    /// <summary>The crosshair's label for one series.</summary>
    public class CrosshairLabelElement
    {
        /// <summary>The text drawn.</summary>
        public string Text { get; set; }
    }

    /// <summary>The crosshair's point in one series.</summary>
    public class CrosshairElement
    {
        /// <summary>The series.</summary>
        public Series Series { get; internal set; }

        /// <summary>The point nearest the cursor.</summary>
        public SeriesPoint SeriesPoint { get; internal set; }

        /// <summary>The point's label.</summary>
        public CrosshairLabelElement LabelElement { get; internal set; }

        /// <summary>Whether the label is drawn.</summary>
        public bool Visible { get; set; }
    }

    /// <summary>The crosshair elements shown together.</summary>
    public class CrosshairElementGroup
    {
        /// <summary>The elements.</summary>
        public IList<CrosshairElement> CrosshairElements { get; internal set; }
    }

    /// <summary>Arguments of the crosshair drawing, whose labels handlers may rewrite or hide.</summary>
    public class CustomDrawCrosshairEventArgs : EventArgs
    {
        /// <summary>The groups shown.</summary>
        public IList<CrosshairElementGroup> CrosshairElementGroups { get; internal set; }
    }

    /// <summary>What lies under a point of the chart.</summary>
    public class ChartHitInfo
    {
        /// <summary>The series point within 8 pixels, or null.</summary>
        public SeriesPoint SeriesPoint { get; internal set; }
    }

    #endregion

    /// <summary>Moves a collection-change handler from a property's old collection to its new one.</summary>
    internal static class CollectionHook
    {
        /// <summary>Unhooks the handler from the old value and hooks it to the new one, where they report changes.</summary>
        internal static void Move(DependencyPropertyChangedEventArgs e, NotifyCollectionChangedEventHandler handler)
        {
            if (e.OldValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= handler;
            }

            if (e.NewValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += handler;
            }
        }
    }
}
