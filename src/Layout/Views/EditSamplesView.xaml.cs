/*
 * Sets up the edit-samples view after its XAML has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Layout.Views
{
    /// <summary>
    /// Interaction logic for EditSamplesView.xaml
    /// </summary>
    public partial class EditSamplesView
    {
        public EditSamplesView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates SampleTypeCol and loads Resources; a
            // resource that is not a DataTemplate makes the cast throw.
            SampleTypeCol.CellTemplate = (DataTemplate)Resources["SampleTypeCell"];
        }
    }
}
