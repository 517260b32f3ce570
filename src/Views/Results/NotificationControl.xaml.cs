/*
 * Code-behind for a notification view: the constructor builds the XAML-defined content, and the
 * Loaded handler takes no action when the control loads.
 */
using System.Windows;

namespace Brimerel.MIP.UI.SessionModule.Views.Results
{
    using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

    /// <summary>
    /// Interaction logic for NotificationControl.xaml
    /// </summary>
    public partial class NotificationControl
    {
        public NotificationControl()
        {
            InitializeComponent();
        }

        private void NotificationControl_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
