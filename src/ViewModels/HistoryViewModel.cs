/*
 * Shows the history of one session: its audit trail records and its digital signatures, each
 * exposed as a read-only view over a private observable collection. Activation clears the
 * selection and reloads both lists from the session, while a successful session update from the
 * facade reloads only the audit trail. Commands open a details dialog for a record, export all of
 * the session's audit trail records into one XML file chosen by the user, and pass a signing
 * request on through SingSessionRequest. Dispose removes the facade subscription and disposes the
 * details dialog view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Microsoft.Win32;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public class HistoryViewModel : BaseTreeViewModel
    {
        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException for a null session or facade. The read-only wrappers are
        /// created once over the private collections, so later Clear and Add calls show through
        /// them without replacing the bound objects.
        /// </summary>
        public HistoryViewModel(Session currentSession, ISessionFacade sessionFacade, Guid viewId, 
            IAuthorization authorization)
            : base (viewId)
        {
            if (currentSession == null) 
                throw new ArgumentNullException("currentSession");
            if (sessionFacade == null) 
                throw new ArgumentNullException("sessionFacade");

            _session = currentSession;
            _sessionFacade = sessionFacade;
            _authorization = authorization;

            AuditTrailRecords = new ReadOnlyObservableCollection<AuditTrailSession>(_auditTrailRecords);
            DigitalSignatures = new ReadOnlyObservableCollection<SessionSignature>(_digitalSignatures);

            OpenDetailsCommand = new RelayCommand(OpenDetails);
            ExportAllCommand = new RelayCommand(x => ExportAll());
            SignTheSessionCommand = new RelayCommand(x => SignTheSession());

            _sessionFacade.UpdateSessionEvent += ReloadHistory;
        }

        #endregion

        #region Overrides of BaseTreeViewModel

        /// <summary>
        /// Clears the selection first so no stale record stays selected after the lists are
        /// rebuilt.
        /// </summary>
        public override void ActivateViewModel()
        {
            SelectedRecord = null;
            LoadAuditTrails();
            LoadSessionSignatures();

            base.ActivateViewModel();
        }

        #endregion

        #region Events

        public event EventHandler<Session> SingSessionRequest;
        #endregion

        #region Properties and backing fields

        public RelayCommand OpenDetailsCommand { get; private set; }
        public RelayCommand ExportAllCommand { get; private set; }
        public RelayCommand SignTheSessionCommand { get; private set; }

        public ReadOnlyObservableCollection<AuditTrailSession> AuditTrailRecords { get; private set; }
        public ReadOnlyObservableCollection<SessionSignature> DigitalSignatures { get; private set; }
        
        public AuditTrailSession SelectedRecord
        {
            get { return _selectedRecord; }
            set
            {
                _selectedRecord = value;
                OnPropertyChanged(() => SelectedRecord);
            }
        }

        public SessionDetailsDialogViewModel SessionDetailsDialogViewModel
        {
            get { return _sessionDetailsDialogViewModel; }
            private set
            {
                // Assigning the same instance does nothing. Otherwise the new dialog view model is
                // announced before the old one is disposed, so bindings move to the new instance
                // first, and assigning null only disposes the old one.
                if (value == _sessionDetailsDialogViewModel) return;

                var oldVm = _sessionDetailsDialogViewModel;
                _sessionDetailsDialogViewModel = value;
                OnPropertyChanged(() => SessionDetailsDialogViewModel);
                oldVm?.Dispose();
            }
        }

        public bool SignedSession => DigitalSignatures.Count > 0;

        /// <summary>
        /// Indicates whether the operator can export the Audit Trail;
        /// it depends on permission to export and if there is at least one AuditTrail record.
        /// </summary>
        public bool CanExport => _auditTrailRecords.Count > 0 &&
                                 _authorization.HasRightsForAny(Activity.ExportAuditTrail);

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _sessionFacade.UpdateSessionEvent -= ReloadHistory;

                    SessionDetailsDialogViewModel?.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Private methods - loading history and session signatures

        private void ReloadHistory(object sender, GenericEvent<RetValSessionBoolString> genericEvent)
        {
            // Failed updates leave the shown records as they are; unlike ActivateViewModel, this
            // path does not reload signatures.
            if (genericEvent.Success)
            {
                SelectedRecord = null;
                LoadAuditTrails();
            }
        }

        private void LoadAuditTrails()
        {
            // Records are fetched on the calling thread, and the collection bound to the view is
            // rebuilt through the application dispatcher. Invoke runs synchronously, so the method
            // returns only after the rebuild.
            var auditTrails = _session.GetAuditTrailSessions();
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    _auditTrailRecords.Clear();
                    foreach (var auditTrail in auditTrails)
                    {
                        _auditTrailRecords.Add(auditTrail);
                        OnPropertyChanged(() => SelectedRecord);
                        OnPropertyChanged(() => CanExport);
                    }
                });
        }

        /// <summary>
        /// Unlike LoadAuditTrails, this runs on the calling thread without the dispatcher.
        /// SignedSession is announced again because it depends on the signature count.
        /// </summary>
        public void LoadSessionSignatures()
        {
            var signatures = _session.GetSignatures();

            _digitalSignatures.Clear();
            foreach (var signature in signatures)
                _digitalSignatures.Add(signature);

            OnPropertyChanged(() => SignedSession);
        }
        #endregion

        #region Export
        private void OpenDetails(object parameter)
        {
            // The command parameter must be an AuditTrailSession; anything else, including null,
            // is ignored. The dialog is told whether the user may export the audit trail.
            var selectedRecord = parameter as AuditTrailSession;
            if (selectedRecord == null) return;

            SessionDetailsDialogViewModel = new SessionDetailsDialogViewModel(selectedRecord,
                _authorization.HasRightsForAny(Activity.ExportAuditTrail))
            {
                IsOpen = true
            };
        }
        private void ExportAll()
        {
            // Builds the XML only when the session has audit trail records; with three records,
            // for example, the document gets three audit trail elements between Open and Close.
            // With none, sessionHistory stays null, the save dialog still appears, and nothing is
            // written even if the user confirms.
            SessionHistory sessionHistory = null;
            var sessionAuditTrails = _session.GetAuditTrailSessions().ToList();

            if (sessionAuditTrails.Any())
            {
                var xmlDoc = new SessionHistoryXmlDocument(_session, DateTime.UtcNow);
                xmlDoc.Open();
                foreach (var item in sessionAuditTrails)
                {
                    xmlDoc.AddAuditTrailElement(item.DataDump);
                }
                xmlDoc.Close();
                sessionHistory = new SessionHistory(_session.Id, xmlDoc.XmlString);
            }

            var saveFileDialog = new SaveFileDialog
            {
                RestoreDirectory = false,
                DefaultExt = "xml",
                Filter = "XML documents |*.xml"
            };

            // ShowDialog returns a nullable bool, so comparing with true treats a cancelled or
            // closed dialog as no.
            if (saveFileDialog.ShowDialog() == true && sessionHistory != null)
            {
                AuditTrailDetailsDialogViewModelBase<AuditTrailSession>.WriteAndOpenTextFile(saveFileDialog.FileName, sessionHistory.XmlHistory);
            }
        }
        #endregion

        private void SignTheSession()
        {
            // Only raises the event with the current session; the subscriber does the signing, and
            // nothing here reloads the signatures.
            SingSessionRequest?.Invoke(this, _session);
        }

        #region Fields

        private readonly Session _session;
        private readonly ISessionFacade _sessionFacade;
        private readonly IAuthorization _authorization;
        private readonly ObservableCollection<AuditTrailSession> _auditTrailRecords = new ObservableCollection<AuditTrailSession>();      
        private readonly ObservableCollection<SessionSignature> _digitalSignatures 
            = new ObservableCollection<SessionSignature>();
        private AuditTrailSession _selectedRecord;
        private SessionDetailsDialogViewModel _sessionDetailsDialogViewModel;

        #endregion
    }
}
