/*
 * Backs a prompt shown before execution that lists pre-execution information items and lets the
 * user continue only while none of them is an error, offering retry otherwise. Update swaps in a
 * new item list and re-announces the derived continue and retry flags. The continue callback goes
 * to the base child window, and Retry cancels the window before calling the optional retry
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public class PreExecutionPromptViewModel : ChildWindowViewModelBase<bool>
    {
        #region Fields

        private readonly Action _retryCallback;

        #endregion

        #region Constructors

        public PreExecutionPromptViewModel(Action<bool> continueCallback, Action retryCallback) :
            base(continueCallback, Guid.NewGuid())
        {
            _retryCallback = retryCallback;
            // Starts empty, so before the first Update, CanExecuteAcceptCommand returns true
            // because All is true on an empty sequence.
            Infos = new ObservableCollection<PreExecutionInformation>();
            RetryCommand = new RelayCommand(_ => Retry());
        }

        #endregion

        #region Interface

        #region Properties

        public RelayCommand RetryCommand { get; private set; }

        public ObservableCollection<PreExecutionInformation> Infos { get; private set; }

        public bool IsRetryAllowed
        {
            // The negation of IsContinueAllowed, so exactly one of the two flags is true at any
            // time.
            get { return !IsContinueAllowed; }
        }

        public bool IsContinueAllowed
        {
            get { return CanExecuteAcceptCommand(); }
        }

        #endregion

        #region Methods

        public void Update(IList<PreExecutionInformation> infos)
        {
            // The collection is replaced rather than edited, so the Infos notification is needed
            // for bindings to see the new list; both flags derive from Infos and are re-announced
            // too.
            Infos = new ObservableCollection<PreExecutionInformation>(infos);
            OnPropertyChanged(() => Infos);
            OnPropertyChanged(() => IsRetryAllowed);
            OnPropertyChanged(() => IsContinueAllowed);
        }

        public override bool CanExecuteAcceptCommand()
        {
            // For items Warning and Info this is true; adding one Error item makes it false.
            return Infos.All(x => x.Type != PreExecutionInformationType.Error);
        }

        #endregion

        #region Base class overrides

        #region Overrides of ViewModelBase

        protected override void Cancel(object parameter)
        {
            // A boolean true parameter is ignored; null, false or any other value goes on to the
            // base cancel.
            if ((parameter is bool) && ((bool)parameter)) return;
            base.Cancel(parameter);
        }

        #endregion

        #endregion

        #endregion

        private void GenerateTestInfo()
        {
            Update(
                new List<PreExecutionInformation>
                {
                    new PreExecutionInformation(PreExecutionInformationType.Warning)
                    {
                        Message =
                            "iiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiiooooooooooooooooooooooooooooo"
                    },
                    new PreExecutionInformation(PreExecutionInformationType.Info) {Message = "???"},
                    new PreExecutionInformation(PreExecutionInformationType.Error) {Message = "!!!"}
                });
        }

        private void Retry()
        {
            // A null parameter passes the guard in Cancel, so the window is cancelled before the
            // retry callback runs.
            Cancel(null);
            if (_retryCallback != null)
            {
                _retryCallback.Invoke();
            }
        }
    }
}
