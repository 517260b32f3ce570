/*
 * Exposes two bindable settings for a chart control, a sequence of series view models and a line
 * thickness, both registered as dependency properties so markup and bindings can set them; the
 * constructor only loads the markup.
 */
using System.Collections.Generic;
using System.Windows;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for Chart.xaml
    /// </summary>
    public partial class Chart
    {
        #region Dependency Properties
        public static readonly DependencyProperty SeriesesProperty =
            DependencyProperty.Register("Serieses", typeof (IEnumerable<SeriesViewModel>), typeof (Chart),
                new FrameworkPropertyMetadata(null));

        public IEnumerable<SeriesViewModel> Serieses
        {
            // The as-cast yields null for the null default or a value of another type, so callers
            // must handle a missing series list.
            get { return GetValue(SeriesesProperty) as IEnumerable<SeriesViewModel>; }
            set { SetValue(SeriesesProperty, value); }
        }

        public static readonly DependencyProperty LineThicknessProperty =
            DependencyProperty.Register("LineThickness", typeof (double), typeof (Chart),
                        new FrameworkPropertyMetadata(1.0));

        public double LineThickness
        {
            get { return (double) GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        #endregion

        public Chart()
        {
            InitializeComponent();
        }
    }
}
