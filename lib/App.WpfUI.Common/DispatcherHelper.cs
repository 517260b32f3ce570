namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Runs actions on the UI thread; without a WPF application (e.g. in tests) it runs them at once.
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action on the UI thread: at once when called there, otherwise queued.
        /// </summary>
        public static void Execute(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var dispatcher = UiDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action, priority);
            }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void ExecuteNow(Action action)
        {
            var dispatcher = UiDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Queues the action on the UI thread at background priority.
        /// </summary>
        public static void ExecuteInBackground(Action action)
        {
            Queue(action, DispatcherPriority.Background);
        }

        /// <summary>
        /// Queues the action on the UI thread for when it is idle.
        /// </summary>
        public static void ExecuteWhenIdle(Action action)
        {
            Queue(action, DispatcherPriority.ApplicationIdle);
        }

        private static void Queue(Action action, DispatcherPriority priority)
        {
            var dispatcher = UiDispatcher();
            if (dispatcher == null)
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action, priority);
            }
        }

        private static Dispatcher UiDispatcher()
        {
            try
            {
                return ApplicationDispatcher();
            }
            catch (Exception exception) when (exception is TypeLoadException || exception is System.IO.FileNotFoundException)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher()
        {
            return Application.Current != null ? Application.Current.Dispatcher : null;
        }
    }
}
