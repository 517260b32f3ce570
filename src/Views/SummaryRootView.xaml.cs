/*
 * Code-behind for the summary view: a button click copies the caret position and selection length
 * from the save-to-file text editor into the view model.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.ViewModels.Summary;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    public partial class SummaryRootView : UserControl
    {
        public SummaryRootView()
        {
            InitializeComponent();
        }

        private void PlaceHolderButton_Click(object sender, RoutedEventArgs e)
        {
          

            // A caret at position 0 leaves the view model's stored position unchanged, but the
            // selection length is copied on every click; the DataContext must be a
            // SummaryRootViewModel, or the cast throws.
            if (SaveToFileTextEdit.SelectionStart > 0)
            {
                ((SummaryRootViewModel)this.DataContext).FileNameCursorPosition = SaveToFileTextEdit.SelectionStart;                
            }
            ((SummaryRootViewModel)this.DataContext).FileNameSelectionLength = SaveToFileTextEdit.SelectionLength;                
        }     
    }
}
