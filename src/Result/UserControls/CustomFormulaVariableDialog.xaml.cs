/*
 * Code-behind for a DevExpress DXWindow dialog whose only work is to load its XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.UserControls
{
    /// <summary>
    /// Interaction logic for CustomFormulaVariableDialog.xaml
    /// </summary>
    public partial class CustomFormulaVariableDialog : DXWindow
    {
        public CustomFormulaVariableDialog()
        {
            InitializeComponent();
        }

    }
}
