/*
 * Shows a 2D chart with bindable axis titles and legend visibility, plus a hover tooltip for data
 * points. On each preview mouse move the chart is hit-tested at the pointer; when a series point
 * is under it, the tooltip is moved next to the pointer, given a SeriesPointData built from that
 * point and its saturation flag, and opened, otherwise it is closed. Leaving the chart also closes
 * it.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Charts;
using Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for Chart2D.xaml
    /// </summary>
    public partial class Chart2D
    {
        #region Dependency Properties

        public static readonly DependencyProperty XAxisTitleProperty =
            DependencyProperty.Register("XAxisTitle", typeof(string), typeof(Chart2D),
                        new FrameworkPropertyMetadata(string.Empty));

        public string XAxisTitle
        {
            get { return GetValue(XAxisTitleProperty) as string; }
            set { SetValue(XAxisTitleProperty, value); }
        }

        public static readonly DependencyProperty YAxisTitleProperty =
            DependencyProperty.Register("YAxisTitle", typeof(string), typeof(Chart2D),
                        new FrameworkPropertyMetadata(string.Empty));

        public string YAxisTitle
        {
            get { return GetValue(YAxisTitleProperty) as string; }
            set { SetValue(YAxisTitleProperty, value); }
        }

        /// <summary>
        /// The legend is shown by default; both axis titles default to an empty string.
        /// </summary>
        public static readonly DependencyProperty IsLegendVisibleProperty =
            DependencyProperty.Register("IsLegendVisible", typeof(bool), typeof(Chart2D), 
                        new FrameworkPropertyMetadata(true));

        public bool IsLegendVisible
        {
            get { return (bool)GetValue(IsLegendVisibleProperty); }
            set { SetValue(IsLegendVisibleProperty, value); }
        }

        #endregion

        public Chart2D()
        {
            InitializeComponent();
        }

        private void Chart_OnMouseLeave(object sender, MouseEventArgs e)
        {
            PointTooltip.IsOpen = false;
        }

        private void Chart_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var hitInfo = Chart.CalcHitInfo(e.GetPosition(Chart));
            // Null-conditional access covers both a null hit result and a hit with no series
            // point; both cases close the tooltip below.
            if (hitInfo?.SeriesPoint != null)
            {
                var point = hitInfo.SeriesPoint;
                // When Tag holds anything other than a ResultChartDataModel, data is null and the
                // comparison below yields false, so the point shows as not saturated.
                var data = point.Tag as ResultChartDataModel;

                var ch = sender as ChartControl;
                var mp = e.GetPosition(ch);
                // Offsets of 15 keep the tooltip below and right of the pointer, e.g. a pointer at
                // (100, 40) places it at (115, 55).
                PointTooltip.HorizontalOffset = mp.X + 15;
                PointTooltip.VerticalOffset = mp.Y + 15;
                PointTooltip.DataContext = new SeriesPointData(point, data?.IsSaturated == true);
                PointTooltip.IsOpen = true;
            }
            else
            {
                PointTooltip.IsOpen = false;
            }
        }
    }

    /// <summary>
    /// Plain holder bound as the tooltip's DataContext, pairing the hovered series point with
    /// whether its data is saturated.
    /// </summary>
    public class SeriesPointData
    {
        #region Constructors
        public SeriesPointData(SeriesPoint point, bool isSaturated)
        {
            _point = point;
            _isSaturated = isSaturated;
        }
        #endregion

        #region Properties
        public SeriesPoint SeriesPoint
        {
            get { return _point; }
            set { _point = value; }
        }

        public bool IsSaturated
        {
            get { return _isSaturated; }
            set { _isSaturated = value; }
        }
        #endregion

        #region Private
        private SeriesPoint _point;
        private bool _isSaturated;
        #endregion
    }
}
