/*
 * Hosts a layout multipoint view with one bindable flag, IsTooltipVisible, which is false until it
 * is set or bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.UserControls
{
    /// <summary>
    /// Interaction logic for ResultLayoutMultipointControl.xaml
    /// </summary>
    public partial class ResultLayoutMultipointControl
    {
        /// <summary>
        /// Registered with a default of false and no change callback, so this class itself takes no
        /// action when the value changes.
        /// </summary>
        public static readonly DependencyProperty IsTooltipVisibleProperty = DependencyProperty.Register(
            "IsTooltipVisible", typeof(bool), typeof(ResultLayoutMultipointControl), new FrameworkPropertyMetadata(false));

        public bool IsTooltipVisible
        {
            get { return (bool)this.GetValue(IsTooltipVisibleProperty); }
            set { this.SetValue(IsTooltipVisibleProperty, value); }
        }

        public ResultLayoutMultipointControl()
        {
            this.InitializeComponent();
        }
    }

}
