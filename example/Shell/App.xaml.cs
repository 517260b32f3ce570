namespace Brimerel.MIP.UI.Shell
{
    using System.Windows;
    using System.Windows.Threading;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// The example's start: reads the settings, composes the module, runs its preload and shows the window.
    /// </summary>
    public partial class App
    {
        private ShellHost host;

        /// <summary>
        /// Starts the host and shows its window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.host = new ShellHost(ShellSettings.Read());
            this.DispatcherUnhandledException += this.OnUnhandledException;

            // The window subscribes to the module's events before the module starts publishing them.
            var window = new MainWindow(this.host);
            this.host.Start();
            this.host.Module.ModuleInfo.PreLoadAction();
            this.MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// Logs an error that reached the shell and shows it; the example keeps running.
        /// </summary>
        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.host.Log.Write(LogLevel.Warning, e.Exception.Message, e.Exception, typeof(App).Name);
            MessageBox.Show(e.Exception.Message, "Session module example", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }
    }
}
