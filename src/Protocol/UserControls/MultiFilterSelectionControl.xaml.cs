/*
 * Code-behind that only loads its XAML layout for the filter selection control; it holds no state
 * or event handling.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol.UserControls
{
    #region Namespace Inclusions


    using DevExpress.Xpf.Editors;

    #endregion

    /// <summary>
    /// Interaction logic for MultiFilterSelectionControl.xaml
    /// </summary>
    public partial class MultiFilterSelectionControl
    {
        #region Constructors and Finalizer

        public MultiFilterSelectionControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
