// Stand-in for DevExpress.Xpf.Core (DXMessageBox, DXWindow, WaitIndicator, DXTabControl) on the plain WPF MessageBox, Window, ProgressBar and TabControl.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Message boxes, answered through the WPF <see cref="MessageBox"/>.
    /// </summary>
    public static class DXMessageBox
    {
        /// <summary>
        /// Shows a message with an OK button.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        /// <summary>
        /// Shows a message with a caption and buttons.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }

        /// <summary>
        /// Shows a message with a caption, buttons and an icon.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        /// <summary>
        /// Shows a message with a caption, buttons, an icon and a default answer.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// Shows a message owned by a window.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button, icon) : MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }
    }

    /// <summary>
    /// A window.
    /// </summary>
    public class DXWindow : Window
    {
    }

    /// <summary>
    /// A busy indicator: an indeterminate progress bar.
    /// </summary>
    public class WaitIndicator : ProgressBar
    {
        /// <summary>
        /// Creates a running indicator.
        /// </summary>
        public WaitIndicator()
        {
            this.IsIndeterminate = true;
            this.MinHeight = 8;
        }
    }

    /// <summary>
    /// A tab control whose tabs are generated from its items.
    /// </summary>
    public class DXTabControl : TabControl
    {
        /// <summary>
        /// Gets or sets the tab item that is selected.
        /// </summary>
        public TabItem SelectedContainer
        {
            get { return (TabItem)this.ItemContainerGenerator.ContainerFromItem(this.SelectedItem); }
            set { this.SelectedItem = value == null ? null : this.ItemContainerGenerator.ItemFromContainer(value); }
        }

        /// <summary>
        /// Gets the tab item at the index, or null when there is none.
        /// </summary>
        public TabItem GetTabItem(int index)
        {
            return (TabItem)this.ItemContainerGenerator.ContainerFromIndex(index);
        }
    }
}
