/*
 * WPF user control whose code-behind only loads the layout and bindings declared in its XAML.
 */
using Brimerel.MIP.UI.SessionModule.UserControls;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    /// <summary>
    /// Interaction logic for PhotometricMeasurementView.xaml
    /// </summary>
    public partial class PhotometricMeasurementView : UserControl
    {
        public PhotometricMeasurementView()
        {
            // Named XAML elements can only be used after this call returns.
            InitializeComponent() ;
         
        }
    }
}
