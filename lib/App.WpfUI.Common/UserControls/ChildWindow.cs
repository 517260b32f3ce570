namespace Brimerel.MIP.UI.App.WpfUI.Common.UserControls
{
    using System.Windows;

    /// <summary>
    /// Helpers for windows opened over a view.
    /// </summary>
    public static class ChildWindow
    {
        /// <summary>Gets the window holding an element, or the application's main window.</summary>
        public static Window GetParentWindow(DependencyObject element)
        {
            var window = element != null ? Window.GetWindow(element) : null;
            return window ?? (Application.Current != null ? Application.Current.MainWindow : null);
        }
    }
}
