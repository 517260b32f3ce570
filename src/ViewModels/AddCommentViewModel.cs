using System;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>   An add comment view model. </summary>
    public class AddCommentViewModel : ChildWindowViewModelBase<Tuple<string, string, bool>>
    {
        #region Fields

        bool _signSession;
        private string _filePath = string.Empty;
        private string _userMessage = string.Empty;

        #endregion

        #region Constructors

        /// <summary>   Initializes a new instance of the &lt;AddCommentViewModel&gt; class. </summary>
        /// <param name="saveActionCallback">   The save action callback. </param>
        /// <param name="filepath">             The filepath. </param>
        public AddCommentViewModel(Action<Tuple<string, string, bool>> saveActionCallback, string filepath, bool signSession)
            : base(saveActionCallback, Guid.NewGuid())
        {
            // With a minimum length of 1, an empty message cannot be accepted; a larger value also
            // rejects shorter messages.
            MinMessageLength = 1;
            _filePath = filepath;
            _signSession = signSession;
            CancelCommand = new RelayCommand(Cancel, CanExecuteCancelCommand);
            // Setting the message through the property also rebuilds the accept parameter and
            // raises its change.
            UserMessage = string.Empty;
            UpdateAcceptCallbackParameters();
        }

        #endregion

        #region Interface

        #region Properties

        /// <summary>   Gets or sets the user message. </summary>
        /// <value> The user message. </value>
        public string UserMessage
        {
            get { return _userMessage; }
            set
            {
                _userMessage = value;
                // The accept parameter is rebuilt on every edit so accepting always passes the
                // current text.
                UpdateAcceptCallbackParameters();
                OnPropertyChanged(() => UserMessage);
            }
        }

        /// <summary>   Gets or sets the length of the message we may enter. </summary>
        /// <value> The length of the message. </value>
        public int MinMessageLength { get; set; }
        #endregion

        /// <summary>   Query if 'parameter' can execute accept command. </summary>
        /// <returns>   True if it can execute accept command, false if not. </returns>
        public override bool CanExecuteAcceptCommand()
        {
            // A null or empty message is rejected before Length is read, so a null value never
            // throws here.
            return !(String.IsNullOrEmpty(UserMessage) || (UserMessage.Length < MinMessageLength));
        }

        #region Overrides of ViewModelBase

        /// <summary>   Closes this object. </summary>
        public override void Close()
        {
            base.Close();
        }

        #endregion

        #endregion

        #region Base class overrides

        #region Overrides of ViewModelBase

        /// <summary>   Handler, called when the cancel. </summary>
        /// <param name="parameter">    The parameter. </param>
        protected override void Cancel(object parameter)
        {
            // A true parameter leaves the dialog open instead of cancelling.
            if ((parameter is bool) && ((bool)parameter)) return;
            base.Cancel(parameter);
        }
        #endregion

        #endregion

        #region Non-interface

        #region Methods

        /// <summary>   Updates the accept callback parameters. </summary>
        private void UpdateAcceptCallbackParameters()
        {
            // The tuple holds message, file path and sign flag, in that order; the save callback
            // reads them by position.
            AcceptCallBackParameter = new Tuple<string, string, bool>(_userMessage, _filePath, _signSession);
        }

        #endregion
        #endregion
    }
}
