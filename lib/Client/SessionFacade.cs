namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Filters;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.Client.Reporting;

    /// <summary>
    /// The session service of one session tab: saving in the session file format (.skax) with the audit trail,
    /// the layout manager, rules and step managers of the session, the result calculation, the settings and the reports.
    /// </summary>
    public class SessionFacade : Reader.Domain.ISessionFacade, IDisposable
    {
        #region Fields

        /// <summary>The folder under the data folder that keeps the temporary copies of sessions.</summary>
        public const string TemporaryFolderName = "Temporary";

        private const string FolderMissingMessage = "The folder {0} does not exist.";
        private const string WriteFailedMessage = "The session could not be written to {0}: {1}";
        private const string AccessDeniedMessage = "Access to {0} is denied.";
        private const string NoPathMessage = "The session has no file to save to.";

        private readonly SettingsFacade settingsFacade;
        private readonly IAuthorization authorization;
        private readonly string dataFolder;
        private readonly object calculationLock = new object();
        private readonly HashSet<string> temporaryFiles = new HashSet<string>();
        private readonly ResultCalculationEngine engine;
        private LayoutManager layoutManager;
        private bool disposed;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionFacade"/> class.
        /// </summary>
        /// <param name="settingsFacade">The settings service: application settings, plate templates, recent sessions.</param>
        /// <param name="authorization">The rights service that gives the user of audit trail entries.</param>
        /// <param name="dataFolder">The folder of saved curves and temporary sessions.</param>
        public SessionFacade(SettingsFacade settingsFacade, IAuthorization authorization, string dataFolder)
        {
            this.settingsFacade = settingsFacade;
            this.authorization = authorization;
            this.dataFolder = dataFolder;
            this.engine = new ResultCalculationEngine(dataFolder);
        }

        #endregion Constructor

        #region Events

        /// <inheritdoc />
        public event EventHandler<Session> TemporarySessionUpdated;

        /// <inheritdoc />
        public event EventHandler<GenericEvent<RetValSessionBoolString>> UpdateSessionEvent;

        /// <inheritdoc />
        public event EventHandler<Session> SessionUpdated;

        /// <inheritdoc />
        public event EventHandler<object> DirtyCheckEvent;

        /// <inheritdoc />
        public event EventHandler<ExceptionEvent> ExceptionCaught;

        /// <inheritdoc />
        public event EventHandler<GenericEvent<RecalculateResponse>> RecalculateResultsEvent;

        /// <inheritdoc />
        public event EventHandler<GenericEvent<SummaryResponse>> GetSummaryEvent;

        /// <inheritdoc />
        public event EventHandler<GenericEvent<Curve>> CurveSavedEvent;

        /// <inheritdoc />
        public event EventHandler<Curve> CurvesUpdated;

        #endregion Events

        #region Properties

        /// <inheritdoc />
        public Guid AttachedSessionId { get; set; }

        #endregion Properties

        #region Saving

        /// <summary>Puts the session's file on the recent list of the settings; a session never saved has none.</summary>
        public void UpdateRecentSession(Session session)
        {
            if (session != null)
            {
                this.settingsFacade.AddRecentSession(session.GetLoadedPath());
            }
        }

        /// <summary>
        /// Writes the session to its loaded path with an audit trail entry of the current user; a new session becomes a saved one.
        /// Raises <see cref="UpdateSessionEvent"/> and, when saved, <see cref="SessionUpdated"/>.
        /// </summary>
        public async Task<RetValSessionBoolString> UpdateSession(Session session, string comment, AuditTrailActionType action = AuditTrailActionType.SessionSaved)
        {
            var result = await Task.Run(() => this.Save(session, session.GetLoadedPath(), comment, action));
            this.OnSaved(result);
            return result;
        }

        /// <summary>Writes the session under a new path, which becomes its loaded path and gives it its name.</summary>
        public async Task<RetValSessionBoolString> SessionSaveAs(Session session, string comment, string path)
        {
            var saved = await Task.Run(() =>
            {
                var oldPath = session.GetLoadedPath();
                var oldName = session.Name;
                session.SetLoadedPath(path);
                session.Name = Path.GetFileName(path);
                var result = this.Save(session, path, comment, AuditTrailActionType.SessionSaved);
                if (!result.Success)
                {
                    session.SetLoadedPath(oldPath);
                    session.Name = oldName;
                }

                return result;
            });
            this.OnSaved(saved);
            return saved;
        }

        /// <summary>
        /// Writes a copy of the session under a new path as a new session: a new id, not run, no run data, run log,
        /// audit trail or signatures, so that it can be run again; the file written is its file (state Loaded), which its
        /// tab saves to and runs from. The copy is returned; the session is left as it was,
        /// and this tab's save events are not raised: the copy opens in a tab of its own.
        /// </summary>
        public Task<RetValSessionBoolString> SessionSaveAsNew(Session session, string comment, string path)
        {
            return Task.Run(() =>
            {
                var copy = CreateNewCopy(session, this.authorization != null ? this.authorization.GetCurrentUser() : null);
                copy.Name = Path.GetFileName(path);
                copy.SetLoadedPath(path);
                return this.Save(copy, path, comment, AuditTrailActionType.SessionSaved);
            });
        }

        /// <summary>Keeps an unsaved copy of the session in the data folder and raises <see cref="TemporarySessionUpdated"/>.</summary>
        public async Task UpdateTemporarySession(Session session)
        {
            var written = await Task.Run(() =>
            {
                var path = Path.Combine(this.dataFolder, TemporaryFolderName, session.Id + ".skax");
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, SessionSerializer.ToBytes(session));
                    lock (this.temporaryFiles)
                    {
                        this.temporaryFiles.Add(path);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    this.OnExceptionCaught(e);
                    return false;
                }

                return true;
            });

            var handler = this.TemporarySessionUpdated;
            if (written && handler != null)
            {
                handler(this, session);
            }
        }

        /// <summary>Releases what the facade keeps for a session that is closed: its temporary copies.</summary>
        public void TryReleaseSession(string path)
        {
            List<string> files;
            lock (this.temporaryFiles)
            {
                files = new List<string>(this.temporaryFiles);
                this.temporaryFiles.Clear();
            }

            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    this.OnExceptionCaught(e);
                }
            }
        }

        /// <summary>Raises <see cref="DirtyCheckEvent"/>, so the views refresh their dirty state.</summary>
        public void DirtyCheck()
        {
            var handler = this.DirtyCheckEvent;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        #endregion Saving

        #region Settings, managers and rules

        /// <inheritdoc />
        public Task<ApplicationSettings> GetApplicationSettings()
        {
            return this.settingsFacade.GetApplicationSettings();
        }

        /// <inheritdoc />
        public Task<IEnumerable<PlateTemplate>> GetPlateTemplates()
        {
            return this.settingsFacade.GetPlateTemplates();
        }

        /// <summary>Returns the plate layout manager of this facade's session (one per facade).</summary>
        public ILayoutManager GetLayoutManager()
        {
            return this.layoutManager ?? (this.layoutManager = new LayoutManager());
        }

        /// <inheritdoc />
        public IProtocolRules GetProtocolRules(Session session)
        {
            return new ProtocolRules(session);
        }

        /// <inheritdoc />
        public IStepManager GetProtocolManager(Protocol protocol, IProtocolRules rules)
        {
            return new StepManager(protocol, rules);
        }

        /// <inheritdoc />
        public IResultRules GetResultRules(Session session)
        {
            return new ResultRules(session);
        }

        /// <inheritdoc />
        public IResultManager GetResultManager(Protocol protocol, IResultRules rules)
        {
            return new ResultManager(protocol, rules);
        }

        #endregion Settings, managers and rules

        #region Results

        /// <summary>Calculates the results of the session and raises <see cref="RecalculateResultsEvent"/>, also when the calculation failed.</summary>
        public Task RecalculateResults(Session session, Guid requester, bool forceFullRecalculation, bool bypassCalculation)
        {
            return Task.Run(() =>
            {
                IResultTree tree = null;
                var success = true;
                try
                {
                    lock (this.calculationLock)
                    {
                        tree = this.engine.Calculate(session, requester, forceFullRecalculation, bypassCalculation);
                    }
                }
                catch (Exception e)
                {
                    // Any failure still answers with the event: the result view waits for it before it takes the next request.
                    success = false;
                    this.OnExceptionCaught(e);
                }

                var handler = this.RecalculateResultsEvent;
                if (handler != null)
                {
                    handler(this, new GenericEvent<RecalculateResponse> { Success = success, Result = new RecalculateResponse { ResultTree = tree, Requester = requester } });
                }
            });
        }

        /// <inheritdoc />
        public Task<IEnumerable<Guid>> GetItemsToRecalculate(Session session, Guid requester)
        {
            return Task.Run(() =>
            {
                lock (this.calculationLock)
                {
                    return this.engine.GetItemsToRecalculate(session, requester);
                }
            });
        }

        /// <summary>Marks results disabled or enabled; the caller recalculates afterwards.</summary>
        public Task<object> SetResultDisable(Session session, List<Guid> resultIds, bool disabled)
        {
            return Task.Run(() =>
            {
                lock (this.calculationLock)
                {
                    return this.engine.SetResultDisable(session, resultIds, disabled);
                }
            });
        }

        /// <inheritdoc />
        public Task<bool> StepRemoveNeedsRecalculation(Session session, Guid stepId)
        {
            return Task.Run(() =>
            {
                lock (this.calculationLock)
                {
                    return this.engine.StepRemoveNeedsRecalculation(session, stepId);
                }
            });
        }

        /// <summary>Builds the summary of a result tree, returns it and raises <see cref="GetSummaryEvent"/>.</summary>
        public Task<SummaryResponse> GetSummary(Session session, IResultTree resultTree)
        {
            return Task.Run(() =>
            {
                SummaryResponse summary;
                lock (this.calculationLock)
                {
                    summary = this.engine.GetSummary(session, resultTree);
                }

                var handler = this.GetSummaryEvent;
                if (handler != null)
                {
                    handler(this, new GenericEvent<SummaryResponse> { Success = summary != null, Result = summary });
                }

                return summary;
            });
        }

        /// <summary>Saves a standard curve to the curve library and raises <see cref="CurveSavedEvent"/>.</summary>
        public Task SaveCurve(Curve curve)
        {
            return Task.Run(() =>
            {
                var success = true;
                try
                {
                    lock (this.calculationLock)
                    {
                        this.engine.SaveCurve(curve);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
                {
                    success = false;
                    this.OnExceptionCaught(e);
                }

                var handler = this.CurveSavedEvent;
                if (handler != null)
                {
                    handler(this, new GenericEvent<Curve> { Success = success, Result = curve });
                }
            });
        }

        /// <inheritdoc />
        public Task<IEnumerable<Curve>> GetCompatibleCurves(MeasurementSuperTechnologyType technologyType, InstrumentType instrumentType)
        {
            return Task.Run(() =>
            {
                lock (this.calculationLock)
                {
                    return this.engine.GetCompatibleCurves(technologyType, instrumentType);
                }
            });
        }

        /// <inheritdoc />
        public Task<IEnumerable<KFactor>> GetKFactors()
        {
            return Task.Run(() =>
            {
                lock (this.calculationLock)
                {
                    return this.engine.GetKFactors();
                }
            });
        }

        /// <summary>Raises <see cref="CurvesUpdated"/>: a curve was saved in another tab.</summary>
        public void OnCurvesUpdated(Curve curve)
        {
            var handler = this.CurvesUpdated;
            if (handler != null)
            {
                handler(this, curve);
            }
        }

        #endregion Results

        #region Reports

        /// <summary>
        /// Makes the report sections asked for in the form of the command: an XPS document for the preview and print commands,
        /// a PDF, an .xlsx workbook (filled into the template when one is given), XML under a Sessions root or tab separated text.
        /// <c>Success</c> is false, with a message, when the export can't be made.
        /// </summary>
        public Task<ExportData> GetExportData(Session session, List<ReportExportType> reports, ReportExportUiData uiData, ExportCommand command, string templateFile)
        {
            return Task.Run(() =>
            {
                try
                {
                    var report = new ReportBuilder(session, uiData, this.CalculateForReport(session)).Build(reports, command);
                    return new ExportData { Success = true, SessionExportData = ReportWriters.Write(report, command, templateFile) };
                }
                catch (Exception e)
                {
                    // A template that is missing or no workbook, a folder denied or no font: the module shows the message.
                    this.OnExceptionCaught(e);
                    return new ExportData { Success = false, Message = e.Message };
                }
            });
        }

        /// <summary>Writes the results of the session into the verification workbook and returns the workbook.</summary>
        public Task<byte[]> ExportVerificationResults(Session session, ReportExportUiData uiData, byte[] workbook)
        {
            return Task.Run(() =>
            {
                var report = new ReportBuilder(session, uiData, this.CalculateForReport(session)).Build(new List<ReportExportType> { new ReportExportType { Type = ExportReportType.ResultExport, ExportList = true } }, ExportCommand.ExportExcelWorkbook);
                return VerificationWorkbook.WriteResults(workbook, session, report);
            });
        }

        /// <summary>Returns whether the workbook is a verification workbook made for the session in the file.</summary>
        public Task<bool> VerifyExcelFile(string sessionPath, byte[] workbook)
        {
            return Task.Run(() =>
            {
                var session = SessionExtensionMethods.GetSession(sessionPath, false, false, false, false);
                return session != null && VerificationWorkbook.IsMadeFor(workbook, session);
            });
        }

        #endregion Reports

        #region IDisposable

        /// <summary>Unhooks the listeners and deletes the temporary copies.</summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.TryReleaseSession(null);
            this.TemporarySessionUpdated = null;
            this.UpdateSessionEvent = null;
            this.SessionUpdated = null;
            this.DirtyCheckEvent = null;
            this.ExceptionCaught = null;
            this.RecalculateResultsEvent = null;
            this.GetSummaryEvent = null;
            this.CurveSavedEvent = null;
            this.CurvesUpdated = null;
        }

        #endregion IDisposable

        #region Private methods

        /// <summary>Returns a deep copy of the session made ready to run again.</summary>
        internal static Session CreateNewCopy(Session session, Platform.Domain.Security.User user)
        {
            var copy = SessionSerializer.Copy(session);
            copy.Id = Guid.NewGuid();
            copy.State = SessionState.New;
            copy.User = user ?? copy.User;
            copy.ExecutedBy = null;
            copy.ExecutionStart = null;
            copy.ExecutionEnd = default(DateTime);
            copy.MeasurementValues.Clear();
            copy.ExecutionLogs.Clear();
            copy.AuditTrails.Clear();
            copy.Signatures.Clear();
            copy.IsDirty = false;
            return copy;
        }

        private static RetValSessionBoolString Failure(Session session, SessionSaveError error, string message)
        {
            return new RetValSessionBoolString { Success = false, ErrorCode = error, Message = message, Session = session };
        }

        private RetValSessionBoolString Save(Session session, string path, string comment, AuditTrailActionType action)
        {
            RetValSessionBoolString result;
            if (string.IsNullOrWhiteSpace(path))
            {
                result = Failure(session, SessionSaveError.FileNotFound, NoPathMessage);
            }
            else
            {
                var state = session.State;
                var entry = new SessionTracker(this.authorization != null ? this.authorization.GetCurrentUser() : null, action, session, comment, true).AuditTrail;
                session.AddAuditTrailSession(entry);
                session.State = (session.State | SessionState.Loaded) & ~SessionState.NotSaved;

                try
                {
                    // Written whole from memory, so a failed serialization leaves the file as it was.
                    File.WriteAllBytes(path, SessionSerializer.ToBytes(session));
                    session.IsDirty = false;
                    result = new RetValSessionBoolString { Success = true, ErrorCode = SessionSaveError.None, Session = session };
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    session.AuditTrails.Remove(entry);
                    session.State = state;
                    this.OnExceptionCaught(e);
                    result = e is DirectoryNotFoundException
                        ? Failure(session, SessionSaveError.FileNotFound, string.Format(FolderMissingMessage, Path.GetDirectoryName(path)))
                        : e is UnauthorizedAccessException
                            ? Failure(session, SessionSaveError.UnauthorizedAccessException, string.Format(AccessDeniedMessage, path))
                            : Failure(session, SessionSaveError.IOException, string.Format(WriteFailedMessage, path, e.Message));
                }
            }

            return result;
        }

        /// <summary>Raises <see cref="UpdateSessionEvent"/> and, when saved, <see cref="SessionUpdated"/>, on the thread that asked for the save.</summary>
        private void OnSaved(RetValSessionBoolString result)
        {
            var handler = this.UpdateSessionEvent;
            if (handler != null)
            {
                handler(this, new GenericEvent<RetValSessionBoolString> { Success = result.Success, Result = result });
            }

            var updated = this.SessionUpdated;
            if (result.Success && updated != null)
            {
                updated(this, result.Session);
            }
        }

        private IResultTree CalculateForReport(Session session)
        {
            lock (this.calculationLock)
            {
                return this.engine.Calculate(session, Guid.Empty, false, false);
            }
        }

        private void OnExceptionCaught(Exception e)
        {
            var handler = this.ExceptionCaught;
            if (handler != null)
            {
                handler(this, new ExceptionEvent { ErrorMessage = e.Message, Exception = e });
            }
        }

        #endregion Private methods
    }
}
