namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels
{
    using System;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Brimerel.MIP.UI.App.WpfUI.Common.Resources;

    /// <summary>
    /// A dialog shown over a view: accept and cancel commands that close it and call back with a parameter.
    /// </summary>
    /// <typeparam name="T">The type of the parameter handed to the callbacks.</typeparam>
    public abstract class ChildWindowViewModelBase<T> : ViewModelBase
    {
        private readonly Action<T> acceptCallback;
        private readonly Action<T> cancelCallback;

        /// <summary>
        /// Creates the dialog with an accept callback.
        /// </summary>
        protected ChildWindowViewModelBase(Action<T> acceptCallback, Guid viewId)
            : this(acceptCallback, null, viewId)
        {
        }

        /// <summary>
        /// Creates the dialog with accept and cancel callbacks.
        /// </summary>
        protected ChildWindowViewModelBase(Action<T> acceptCallback, Action<T> cancelCallback, Guid viewId)
            : base(viewId)
        {
            this.acceptCallback = acceptCallback;
            this.cancelCallback = cancelCallback;
            this.AcceptCommand = new RelayCommand(this.Accept, o => this.CanExecuteAcceptCommand());
            this.CancelCommand = new RelayCommand(this.Cancel, this.CanExecuteCancelCommand);
        }

        /// <summary>Gets or sets whether the dialog is shown.</summary>
        public bool IsOpen
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the dialog's description.</summary>
        public string Description
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the parameter handed to the callbacks.</summary>
        public T AcceptCallBackParameter
        {
            get { return this.Get<T>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the accept command.</summary>
        public RelayCommand AcceptCommand { get; set; }

        /// <summary>Gets or sets the cancel command.</summary>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>Whether the dialog can be accepted.</summary>
        public virtual bool CanExecuteAcceptCommand()
        {
            return true;
        }

        /// <summary>Whether the dialog can be cancelled.</summary>
        public virtual bool CanExecuteCancelCommand(object param)
        {
            return true;
        }

        /// <summary>Closes the dialog.</summary>
        public override void Close()
        {
            this.IsOpen = false;
            base.Close();
        }

        /// <summary>Closes the dialog and calls the accept callback.</summary>
        protected virtual void Accept(object parameter)
        {
            this.IsOpen = false;
            if (this.acceptCallback != null)
            {
                this.acceptCallback(this.AcceptCallBackParameter);
            }
        }

        /// <summary>Closes the dialog and calls the cancel callback.</summary>
        protected virtual void Cancel(object parameter)
        {
            this.IsOpen = false;
            if (this.cancelCallback != null)
            {
                this.cancelCallback(this.AcceptCallBackParameter);
            }
        }
    }

    /// <summary>
    /// A message dialog: Yes calls the accept callback, No (shown while <see cref="NoButtonVisible"/>) calls the second
    /// callback, and Cancel only closes the dialog. Cancel is a button of its own where the cancel text is Cancel
    /// (Yes, No, Cancel); otherwise the No button shows the cancel text (Yes/No, Continue/Abort).
    /// </summary>
    public class SimpleChildWindowViewModel : ChildWindowViewModelBase<object>
    {
        /// <summary>Creates the dialog with an accept callback.</summary>
        public SimpleChildWindowViewModel(Action<object> acceptCallback, Guid viewId)
            : this(acceptCallback, null, viewId)
        {
        }

        /// <summary>Creates the dialog with accept (Yes) and No callbacks.</summary>
        public SimpleChildWindowViewModel(Action<object> acceptCallback, Action<object> noCallback, Guid viewId)
            : base(acceptCallback, noCallback, viewId)
        {
            this.NoCommand = this.CancelCommand;
            this.CancelCommand = new RelayCommand(o => this.IsOpen = false);
            this.NoButtonVisible = true;
            this.OkButtonText = AppWpf_UI_Common.BtnYes;
        }

        /// <summary>Gets the No command: closes the dialog and calls the second callback.</summary>
        public RelayCommand NoCommand { get; private set; }

        /// <summary>Gets or sets the title.</summary>
        public string Title
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the message.</summary>
        public string MessageText
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the accept button's text.</summary>
        public string OkButtonText
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the cancel button's text.</summary>
        public string CancelButtonText
        {
            get { return this.Get<string>(); }
            set
            {
                this.Set(value);
                this.OnButtonsChanged();
            }
        }

        /// <summary>Gets or sets whether the No button is shown.</summary>
        public bool NoButtonVisible
        {
            get { return this.Get<bool>(); }
            set
            {
                this.Set(value);
                this.OnButtonsChanged();
            }
        }

        /// <summary>Gets whether a Cancel button that only closes the dialog is shown beside No.</summary>
        public bool CancelButtonVisible
        {
            get { return this.NoButtonVisible && this.CancelButtonText == AppWpf_UI_Common.BtnCancel; }
        }

        /// <summary>Gets the No button's text: No beside a Cancel button, else the cancel text.</summary>
        public string NoButtonText
        {
            get { return this.CancelButtonVisible || this.CancelButtonText == null ? AppWpf_UI_Common.BtnNo : this.CancelButtonText; }
        }

        private void OnButtonsChanged()
        {
            this.OnPropertyChanged("CancelButtonVisible");
            this.OnPropertyChanged("NoButtonText");
        }
    }
}
