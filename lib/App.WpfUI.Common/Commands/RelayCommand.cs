namespace Brimerel.MIP.UI.App.WpfUI.Common.Commands
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command whose owner tells it when its executability may have changed.
    /// </summary>
    public interface IOwnedCommand : ICommand
    {
        /// <summary>Raises CanExecuteChanged.</summary>
        void RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A command that calls delegates.
    /// </summary>
    public class RelayCommand : IOwnedCommand
    {
        private Action<object> execute;
        private Predicate<object> canExecute;

        /// <summary>
        /// Creates the command.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Raised when executability may have changed, also on WPF's requery.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                this.OwnCanExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                this.OwnCanExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        private event EventHandler OwnCanExecuteChanged;

        /// <summary>
        /// Whether the command can run.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this.execute != null && (this.canExecute == null || this.canExecute(parameter));
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        public void Execute(object parameter)
        {
            if (this.execute != null)
            {
                this.execute(parameter);
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = this.OwnCanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Drops the delegates so that the command keeps nothing alive; it no longer runs.
        /// </summary>
        public void ClearDelegates()
        {
            this.execute = null;
            this.canExecute = null;
        }
    }

    /// <summary>
    /// The application-wide edit commands.
    /// </summary>
    public enum ApplicationCommandType
    {
        /// <summary>Copy.</summary>
        Copy,

        /// <summary>Cut.</summary>
        Cut,

        /// <summary>Paste.</summary>
        Paste,

        /// <summary>Delete.</summary>
        Delete,

        /// <summary>Select all.</summary>
        SelectAll,

        /// <summary>Stop.</summary>
        Stop,

        /// <summary>Undo.</summary>
        Undo,

        /// <summary>Redo.</summary>
        Redo
    }
}
