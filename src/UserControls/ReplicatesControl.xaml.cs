/*
 * Code-behind for the replicates view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for ReplicatesControl.xaml
    /// </summary>
    public partial class ReplicatesControl : UserControl
    {
        #region --- Constructor ---

        public ReplicatesControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
