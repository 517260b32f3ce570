using System;
using System.Windows;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// ViewModel for EditSamplesDialog.
    /// </summary>
    public class EditSamplesDialogViewModel : ChildWindowViewModelBase<SampleDefinitionViewModel>
    {
        private readonly SampleDefinitionViewModel _sampleDefinition;

        #region Construction and Initializing methods

        /// <summary>
        /// Initialize a new instance of the <see cref="EditSamplesDialogViewModel"/> class.
        /// </summary>
        /// <param name="sampleDefinition">Represents samples in the editor.</param>
        /// <param name="saveActionCallback">Accept callback.</param>
        /// <param name="cancelActionCallback">Cancel callback.</param>
        public EditSamplesDialogViewModel(SampleDefinitionViewModel sampleDefinition, Action<SampleDefinitionViewModel> saveActionCallback, Action<SampleDefinitionViewModel> cancelActionCallback = null)
            : base(saveActionCallback, cancelActionCallback, Guid.NewGuid())
        {
            // The dialog's button state and disposal both go through the sample definition, so it
            // is required up front rather than checked on each use.
            if (sampleDefinition == null)
            {
                throw new ArgumentNullException(nameof(sampleDefinition));
            }

            _sampleDefinition = sampleDefinition;
            // Forwarding the editor's command state keeps the dialog's accept button enabled only
            // while the sample edits can be applied; without these handlers the button would keep
            // the state it had when first queried.
            _sampleDefinition.ApplyChangesCommand.CanExecuteChanged += ApplyChangesCommand_CanExecuteChanged;
            _sampleDefinition.DiscardChangesCommand.CanExecuteChanged += DiscardChangesCommand_CanExecuteChanged;
            AllowCancel = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the samples definitions.
        /// </summary>
        public SampleDefinitionViewModel SampleDefinition
        {
            get { return _sampleDefinition; }
        }

        /// <summary>
        /// Gets a value indicating whether it allows cancel or not.
        /// </summary>
        public bool AllowCancel { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Accept is enabled exactly when the editor's ApplyChanges command could run; the null
        /// argument follows the editor command's own check.
        /// </summary>
        public override bool CanExecuteAcceptCommand()
        {
            return SampleDefinition.ApplyChangesCommand.CanExecute(null);
        }

        /// <summary>
        /// Cancel follows the editor's DiscardChanges command, so the cancel button is disabled
        /// while there is nothing to discard; the passed parameter is ignored.
        /// </summary>
        public override bool CanExecuteCancelCommand(object param)
        {
            return SampleDefinition.DiscardChangesCommand.CanExecute(null);
        }
        #endregion

        #region Protected and Private Methods

        /// <summary>
        /// Releases the unmanaged resources used by this object
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to
        /// release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribing matters because the sample definition holds these delegates
                    // and would otherwise keep this dialog reachable after it closes.
                    _sampleDefinition.ApplyChangesCommand.CanExecuteChanged -= ApplyChangesCommand_CanExecuteChanged;
                    _sampleDefinition.DiscardChangesCommand.CanExecuteChanged -= DiscardChangesCommand_CanExecuteChanged;
                }
            }

            // The base disposal always runs, even when this object was already disposed or is
            // finalizing, so the base class decides for itself what to release.
            base.Dispose(disposing);
        }

        #endregion

        private void ApplyChangesCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            // A change in the editor's apply state has to be re-raised on the dialog's own
            // command, or bound buttons would not query it again.
            AcceptCommand.RaiseCanExecuteChanged();
        }

        private void DiscardChangesCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            CancelCommand.RaiseCanExecuteChanged();
        }
    }
}
