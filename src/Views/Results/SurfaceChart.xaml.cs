/*
 * Code-behind for a surface chart view whose Loaded handler builds a vertical color gradient that
 * runs from red at the top through orange, yellow and green to a green-cyan at the bottom.
 */
namespace Brimerel.MIP.UI.SessionModule.Views.Results
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for SurfaceChart.xaml
    /// </summary>
    public partial class SurfaceChart : UserControl
    {
        public SurfaceChart()
        {
            InitializeComponent();
        }

        private void SurfaceChart_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Relative points (0,0) to (0,1) make the gradient run from the top edge to the bottom
            // edge of the area it paints, with no horizontal change.
            var innerColorGradientBrush = new LinearGradientBrush
                                              {
                                                  StartPoint = new Point(0, 0),
                                                  EndPoint = new Point(0, 1)
                                              };
            // Offsets run from 0 at the top to 1 at the bottom; for example, at offset 0.3,
            // halfway between the 0.2 and 0.4 stops, the color is an even blend of orange and
            // yellow.
            innerColorGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(255, 0, 0), 0));
            innerColorGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(255, 106, 0), 0.2));
            innerColorGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(255, 255, 0), 0.4));
            innerColorGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(0, 255, 0), 0.6));
            innerColorGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(0, 255, 144), 0.8));
            // Repeating the 0.8 color at offset 1 keeps the bottom fifth one solid color.
            innerColorGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(0, 255, 144), 1));
        }
    }
}
