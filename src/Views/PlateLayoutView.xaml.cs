using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    /// <summary>
    /// Interaction logic for PlateLayoutView.xaml
    /// </summary>
    public partial class PlateLayoutView : UserControl
    {
        /// <summary>
        /// The constructor only builds the control.
        /// </summary>
        public PlateLayoutView()
        {
            // InitializeComponent loads the XAML tree; named elements are null before this call.
            InitializeComponent() ;
   
        }

        /// <summary>
        /// Ctrl+A, which the plate and cuvette controls raise as SelectAll, selects all samples through the tree item.
        /// </summary>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var item = DataContext as IBaseTreeViewModel;
            if (item != null)
            {
                item.SelectAll();
                e.Handled = true;
            }
        }
    }
}
