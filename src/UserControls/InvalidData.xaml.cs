/*
 * Loads its markup, then binds it to the supplied view model by setting that as its DataContext.
 */
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    public partial class InvalidData : UserControl
    {
        #region Constructor
        public InvalidData(InvalidDataViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
        #endregion
    }
}
