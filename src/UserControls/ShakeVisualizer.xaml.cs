using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for ShakeVisualizer.xaml
    /// </summary>
    public partial class ShakeVisualizer : UserControl
    {
        /// <summary>
        /// Initialize instance of <see cref="ShakeVisualizer" /> class.
        /// </summary>
        public ShakeVisualizer()
        {
            // Only loads the XAML. The canvas parts are named for use from XAML or other code, not
            // from this file.
            InitializeComponent();
        }

    }
}
