/*
 * Describes a chart series as a plain WPF control, so it can be declared with bindings;
 * ChartDiagramControl builds one chart series from each instance for every data group. Only
 * CrosshairLabelPattern, Visible, UseGroupColor and DataSource are dependency properties and can
 * therefore take a binding; the rest are plain properties. The constructor fills in defaults for
 * animation, scale types, legend, tooltips and a black brush.
 */
using System.ComponentModel;
using M = System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Charts;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
  /// <summary>
  ///   DiagramSeries with the properties of Series.
  /// </summary>
  public class DiagramSeries : Control
  {
        /// <summary>
        /// {A} and {V} are the chart's argument and value placeholders, so the default crosshair
        /// label reads argument:value.
        /// </summary>
        public static readonly DependencyProperty CrosshairLabelPatternProperty = DependencyProperty.Register(
                "CrosshairLabelPattern",
                typeof(string),
                typeof(DiagramSeries),
                new PropertyMetadata("{A}:{V}"));

        /// <summary>
        /// ChartDiagramControl copies a binding on this property to the built chart series, so a
        /// bound value keeps toggling that series.
        /// </summary>
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
                "Visible",
                typeof(bool),
                typeof(DiagramSeries),
                new PropertyMetadata(true));

        /// <summary>
        /// When true, which is the default, ChartDiagramControl replaces the built series' brush
        /// with the group's color.
        /// </summary>
        public static readonly DependencyProperty UseGroupColorProperty = DependencyProperty.Register(
                "UseGroupColor",
                typeof(bool),
                typeof(DiagramSeries),
                new PropertyMetadata(true));

        /// <summary>
        /// Only a binding here is used: ChartDiagramControl copies it to the chart series. Without
        /// a binding, the series data comes from the group, whatever plain value is set.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource",
            typeof(object),
            typeof(DiagramSeries),
            new PropertyMetadata(true));

        /// <summary>
        ///     Initializes a new instance of the <see cref="DiagramSeries" /> class.
        /// </summary>
        public DiagramSeries()
        {
            // Defaults that apply unless overridden after construction; {S} in the tooltip series
            // pattern is the series-name placeholder.
            AnimationAutoStartMode = AnimationAutoStartMode.PlayOnce;
            ArgumentScaleType = ScaleType.Auto;
            ShowInLegend = true;
            ToolTipHintDataMember = string.Empty;
            ToolTipPointPattern = string.Empty;
            ToolTipSeriesPattern = "{S}";
            ValueScaleType = ScaleType.Numerical;
            // Brushes.Black is a shared frozen brush, so replace it rather than change its color.
            Brush = Brushes.Black;
        }

        #region Properties
        public bool? CrosshairEnabled { get; set; }

        public string CrosshairLabelPattern
        {
            get { return GetValue(CrosshairLabelPatternProperty) as string; }
            set { SetValue(CrosshairLabelPatternProperty, value); }
        }

        public DataTemplate CrosshairLabelTemplate { get; set; }

        public bool? CrosshairLabelVisibility { get; set; }

        public SolidColorBrush Brush { get; set; }

        public bool ColorEach { get; set; }

        public AnimationAutoStartMode AnimationAutoStartMode { get; set; }

        public string ArgumentDataMember { get; set; }

        public ScaleType ArgumentScaleType { get; set; }

        public bool CheckableInLegend { get; set; }

        public bool CheckedInLegend { get; set; }

        public ConjunctionTypes DataFiltersConjunctionMode { get; set; }

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public string DisplayName { get; set; }

        public SeriesLabel Label { get; set; }

        public bool LabelsVisibility { get; set; }

        public DataTemplate LegendMarkerTemplate { get; set; }

        public string LegendTextPattern { get; set; }

        public bool ShowInLegend { get; set; }

        public bool? ToolTipEnabled { get; set; }

        public object ToolTipHint { get; set; }

        public string ToolTipHintDataMember { get; set; }

        public string ToolTipPointPattern { get; set; }

        public DataTemplate ToolTipPointTemplate { get; set; }

        public string ToolTipSeriesPattern { get; set; }

        public DataTemplate ToolTipSeriesTemplate { get; set; }

        public string ValueDataMember { get; set; }

        public ScaleType ValueScaleType { get; set; }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public bool UseGroupColor
        {
            get { return (bool)GetValue(UseGroupColorProperty); }
            set { SetValue(UseGroupColorProperty, value); }
        }

        #endregion
    }
}
