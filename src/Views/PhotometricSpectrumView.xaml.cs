/*
 * WPF user control whose only code loads the layout declared in its XAML.
 */
using Brimerel.MIP.UI.SessionModule.UserControls;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    /// <summary>
    /// Interaction logic for PhotometricSpectrumView.xaml
    /// </summary>
    public partial class PhotometricSpectrumView : UserControl
    {
        public PhotometricSpectrumView()
        {
            // No DataContext is set here, so it is left to WPF inheritance from the parent
            // element.
            InitializeComponent();
          
        }
    }
}
