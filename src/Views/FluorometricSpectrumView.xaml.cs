/*
 * WPF user control whose only code loads its XAML-defined layout.
 */
using Brimerel.MIP.UI.SessionModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    /// <summary>
    /// Interaction logic for FluorometricSpectrumView.xaml
    /// </summary>
    public partial class FluorometricSpectrumView : UserControl
    {
        public FluorometricSpectrumView()
        {
            // Sets no DataContext, so bindings use the one inherited from the parent element.
            InitializeComponent() ;
          
        }
    }
}
