/*
 * Overlay control with two bindable settings, the wait indicator text and a size, registered as
 * dependency properties so markup and bindings can set them; the constructor only loads the
 * markup.
 */
using System.Windows;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for WaitIndicatorOverlayControl.xaml
    /// </summary>
    public partial class WaitIndicatorOverlayControl
    {
        #region Dependency Propertys

        public static readonly DependencyProperty WaitIndicatorTextProperty =
            DependencyProperty.Register("WaitIndicatorText", typeof (string), typeof (WaitIndicatorOverlayControl),
                new FrameworkPropertyMetadata(string.Empty));

        public string WaitIndicatorText
        {
            get { return GetValue(WaitIndicatorTextProperty) as string; }
            set { SetValue(WaitIndicatorTextProperty, value); }
        }

        /// <summary>
        /// Size defaults to 0.0 and the text to an empty string until they are set or bound.
        /// </summary>
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(double), typeof(WaitIndicatorOverlayControl),
                new FrameworkPropertyMetadata(0.0));

        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
        #endregion

        public WaitIndicatorOverlayControl()
        {
            InitializeComponent();
        }
    }
}
