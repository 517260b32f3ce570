/*
 * Shows a 3D chart whose X, Y and Z axis titles are dependency properties pushed into the chart's
 * axes by change callbacks, plus number-format settings. Hovering shows a delayed tooltip: each
 * preview mouse move maps the pointer into data coordinates, closes the tooltip, moves it, sets
 * the new point as its content and restarts a one-shot timer whose callback opens it. The tooltip
 * therefore appears only after the pointer rests for a second over the data, and moving off the
 * data or leaving the chart closes it and stops the timer.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for Chart3D.xaml
    /// </summary>
    public partial class Chart3D
    {
        /// <summary>
        /// Created lazily on the first hover over data and reused afterwards; its callback runs on
        /// a thread-pool thread.
        /// </summary>
        private Timer _timer;

        #region Dependency Properties

        public static readonly DependencyProperty XAxisTitleProperty =
            DependencyProperty.Register("XAxisTitle", typeof(string), typeof(Chart3D),
                        new FrameworkPropertyMetadata(string.Empty, XAxisTitle_PropertyChangedCallback));

        public string XAxisTitle
        {
            get { return GetValue(XAxisTitleProperty) as string; }
            set { SetValue(XAxisTitleProperty, value); }
        }

        public static readonly DependencyProperty YAxisTitleProperty =
            DependencyProperty.Register("YAxisTitle", typeof(string), typeof(Chart3D),
                        new FrameworkPropertyMetadata(string.Empty, YAxisTitle_PropertyChangedCallback));

        public string YAxisTitle
        {
            get { return GetValue(YAxisTitleProperty) as string; }
            set { SetValue(YAxisTitleProperty, value); }
        }

        public static readonly DependencyProperty ZAxisTitleProperty =
            DependencyProperty.Register("ZAxisTitle", typeof(string), typeof(Chart3D),
                        new FrameworkPropertyMetadata(string.Empty, ZAxisTitle_PropertyChangedCallback));

        public string ZAxisTitle
        {
            get { return GetValue(ZAxisTitleProperty) as string; }
            set { SetValue(ZAxisTitleProperty, value); }
        }

        #region Property NumberFormat

        /// <summary>
        /// NumberFormat defaults to 1 and NumberFormatType to the display format; together they
        /// drive GetRoundedValue.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty =
                    DependencyProperty.Register("NumberFormat", typeof(int), typeof(Chart3D),
                            new FrameworkPropertyMetadata(1));

        public int NumberFormat
        {
            get { return (int)GetValue(NumberFormatProperty); }
            set { SetValue(NumberFormatProperty, value); }
        }

        public static readonly DependencyProperty NumberFormatTypeProperty =
                    DependencyProperty.Register("NumberFormatType", typeof(CalculatedDataNumberFormatType), typeof(Chart3D),
                            new FrameworkPropertyMetadata(CalculatedDataNumberFormatType.NumberFormatForDisplay));

        public CalculatedDataNumberFormatType NumberFormatType
        {
            get { return (CalculatedDataNumberFormatType)GetValue(NumberFormatTypeProperty); }
            set { SetValue(NumberFormatTypeProperty, value); }
        }
        #endregion
        #endregion

        public Chart3D()
        {
            InitializeComponent();
        }

        /// <summary>
        /// In each axis title callback the as-cast with a null check skips non-Chart3D objects, and
        /// the new value is copied straight into the matching chart axis, so a null or non-string
        /// value clears the title.
        /// </summary>
        private static void XAxisTitle_PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var control = dependencyObject as Chart3D;
            if (control != null)
            {
                control.Chart.AxisX.Title = e.NewValue as string;
            }
        }

        private static void YAxisTitle_PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var control = dependencyObject as Chart3D;
            if (control != null)
            {
                control.Chart.AxisY.Title = e.NewValue as string;
            }
        }

        private static void ZAxisTitle_PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var control = dependencyObject as Chart3D;
            if (control != null)
            {
                control.Chart.AxisZ.Title = e.NewValue as string;
            }
        }

        private void Chart_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var ch = Chart;
            var mp = e.GetPosition(ch);
            // PointToData returns no value when the pointer is off the plotted data, and that case
            // takes the else branch.
            var mp3d = ch.PointToData(mp);
            if (mp3d != null)
            {
                // Closing first hides a tooltip opened for the previous position, so it never
                // shows stale coordinates while the pointer keeps moving.
                Tooltip.IsOpen = false;
                if (_timer == null)
                {
                    _timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
                }
                Tooltip.HorizontalOffset = mp.X + 15;
                Tooltip.VerticalOffset = mp.Y + 15;
                mp3d = new Point3D(mp3d.Value.X, mp3d.Value.Y, mp3d.Value.Z);
                Tooltip.DataContext = mp3d;
                // A due time of 1000 ms with a period of -1 fires once, so every move pushes the
                // opening back a full second.
                _timer.Change(1000, -1);
            }
            else
            {
                Tooltip.IsOpen = false;
                _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        #region number format
        private double GetRoundedValue(double value)
        {
            return ValueFormat.GetRoundedValue(value, NumberFormat, NumberFormatType);
        }
        #endregion

        private void Chart_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Tooltip.IsOpen = false;
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Timer callbacks do not run on the UI thread, so the tooltip is opened through
        /// DispatcherHelper.ExecuteNow instead of directly.
        /// </summary>
        private void TimerCallback(object target)
        {
            DispatcherHelper.ExecuteNow(() => { Tooltip.IsOpen = true; });
        }
    }
}
