/*
 * Builds and drives the summary tree of a session view: a root node with one summary child, a
 * ribbon category, and the export, save, print and spreadsheet-verification flows reached from
 * them. Export runs in two stages: GetExportData asks the session facade for bytes and caches them
 * in _exportData, then Save, SaveAs or PrintExportNow write that cached buffer to disk, so a data
 * request must complete first. Summary content follows the facade's recalculation and summary
 * events. A recalculation either requests a summary at once, when the summary node is selected, or
 * sets _updateSummary so the request waits for activation or an export. A verification workbook is
 * read into _verificationStream, checked by the facade, and its validity is mirrored onto the root
 * node.
 */
namespace Brimerel.MIP.UI.SessionModule.Summary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xml.Linq;

    using DevExpress.Xpf.Core;

    using Microsoft.Practices.Prism.Events;
    using Microsoft.Win32;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.Resources;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
    using Brimerel.MIP.UI.SessionModule.General;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Resources;
    using Brimerel.MIP.UI.SessionModule.Summary.ViewModels;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Summary;
    using Brimerel.MIP.UI.SessionModule._Summary.Ribbon;
    using IAuthorization = Brimerel.MIP.Platform.Domain.IAuthorization;
    using Session = Brimerel.MIP.Platform.Domain.Session;
    using ISessionFacade = Brimerel.MIP.Reader.Domain.ISessionFacade;
    using SaveOptions = Brimerel.MIP.Platform.Domain.SaveOptions;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;

    /// <summary>
    ///     The Tree manager for summary tree
    /// </summary>
    public class SummaryTreeManager : TreeManager<SummaryRootViewModel>
    {
        #region Fields

        /// <summary>
        ///     The session view model
        /// </summary>
        private readonly ISessionExecutor _sessionExecutor;

        /// <summary>
        ///     The authorization
        /// </summary>
        private readonly IAuthorization _authorization;

        /// <summary>
        ///     The ribbon
        /// </summary>
        private CategoryModel _ribbon;

        /// <summary>
        ///     The session
        /// </summary>
        private Session _session;

        /// <summary>
        ///     The view id
        /// </summary>
        private Guid _viewId;

        /// <summary>
        ///     The export report
        /// </summary>
        private Action<ExportCommand, string, bool, Guid, bool, string> _exportReport;

        /// <summary>
        ///     The write exception to log
        /// </summary>
        private Action<Exception> _writeExceptionToLog;

        /// <summary>
        ///     The export data
        /// </summary>
        private ExportData _exportData;

        /// <summary>
        ///     The can export session
        /// </summary>
        private bool _canExportSession;

        /// <summary>
        ///     The execution facade
        /// </summary>
        private IExecutionFacade _executionFacade;

        /// <summary>
        ///     The event aggregator
        /// </summary>
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// The verification stream
        /// </summary>
        private MemoryStream _verificationStream;

        /// <summary>
        /// The verification file valid
        /// </summary>
        private bool _verificationFileValid;

        /// <summary>
        /// The export folder
        /// </summary>
        private string _exportFolder;

        /// <summary>
        /// The summary node
        /// </summary>
        private SummaryNodeViewModel _summaryNode;

        /// <summary>
        /// The session facade
        /// </summary>
        private ISessionFacade _sessionFacade;

        /// <summary>
        /// The result tree
        /// </summary>
        private IResultTree _resultTree;

        /// <summary>
        /// Determines whether [update summary]
        /// </summary>
        private bool _updateSummary;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SummaryTreeManager" /> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="facade">The facade.</param>
        /// <param name="executionFacade">The execution facade.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="viewId">The view id.</param>
        /// <param name="exportReport">The export report.</param>
        /// <param name="sessionExecutor">The session executor.</param>
        /// <param name="writeExceptionToLog">The write exception to log.</param>
        /// <param name="authorization">The authorization.</param>
        public SummaryTreeManager(Session session, Platform.Domain.ISessionFacade facade, IExecutionFacade executionFacade, IEventAggregator eventAggregator, Guid viewId, Action<ExportCommand, string, bool, Guid, bool, string> exportReport, ISessionExecutor sessionExecutor, Action<Exception> writeExceptionToLog, IAuthorization authorization)
            : base(session, facade, eventAggregator, viewId)
        {
            // _session starts as the constructor argument and is replaced with the base class's
            // Session in OnSessionUpdated, so later exports read the most recent session object.
            this._session = session;
            this._viewId = viewId;
            this._exportReport = exportReport;
            this._writeExceptionToLog = writeExceptionToLog;
            this._executionFacade = executionFacade;
            this._eventAggregator = eventAggregator;
            this._sessionExecutor = sessionExecutor;
            this._authorization = authorization;
            // The export folder defaults to the user's documents folder; SaveAs and
            // SaveExcelVerify overwrite it with the directory of each non-temporary file they
            // write.
            this._exportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // The platform facade is cast to the reader-domain facade; an object that does not
            // implement it makes the cast throw InvalidCastException and the constructor fail.
            // From here until Dispose, every recalculation reaches OnResultsRecalculated.
            this._sessionFacade = (ISessionFacade)facade;
            this._sessionFacade.RecalculateResultsEvent += this.OnResultsRecalculated;

            // The backing field defaults to false, so this is a real change; if no root node
            // exists yet, only the field is set, and CreateSummaryTree does not copy it across
            // later.
            this.VerificationFileValid = true;
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        ///     Gets the Session View Model.
        /// </summary>
        /// <value>The session view model.</value>
        
        public SessionViewModel SessionViewModel
        {
            get
            {
                // Null whenever the executor is some other ISessionExecutor implementation, so
                // every caller in this class checks or passes on a possible null.
                return this._sessionExecutor as SessionViewModel;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [verification template valid].
        /// </summary>
        /// <value><c>true</c> if [verification template valid]; otherwise, <c>false</c>.</value>
        public bool VerificationFileValid
        {
            get
            {
                return this._verificationFileValid;
            }

            set
            {
                // The change check means setting the same value twice never touches the root node.
                // A value set while RootNode is null stays only in this field.
                if (this._verificationFileValid != value)
                {
                    this._verificationFileValid = value;
                    if (this.RootNode != null)
                    {
                        this.RootNode.VerificationTemplateValid = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the summary node.
        /// </summary>
        /// <value>The summary node.</value>
        public SummaryNodeViewModel SummaryNode
        {
            get
            {
                return this._summaryNode;
            }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        /// <summary>
        ///     Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // Teardown releases the ribbon, the root's summary content, both facade handlers, the
            // summary node handler and the verification stream, each only when it exists.
            if (this._ribbon != null)
            {
                this._ribbon.Dispose();
            }

            if (this.RootNode != null)
            {
                this.RootNode.DisposeSummary();
            }

            if (this._sessionFacade != null)
            {
                // GetSummaryEvent is attached only while a summary request is pending; removing a
                // handler that is not attached has no effect on a standard event, so this covers
                // both cases.
                this._sessionFacade.GetSummaryEvent -= this.OnSummaryReceived;
                this._sessionFacade.RecalculateResultsEvent -= this.OnResultsRecalculated;
            }

            if (this._summaryNode != null)
            {
                this._summaryNode.SummaryNodeActivated -= this.OnSummaryNodeActivated;
            }

            if (this._verificationStream != null)
            {
                this._verificationStream.Close();
                this._verificationStream.Dispose();
            }
        }

        /// <summary>
        ///     Creates the tree.
        /// </summary>
        /// <returns>The summary root node view model.</returns>
        public override SummaryRootViewModel CreateTree()
        {
            // Reads the base class's current session; Protocol must be set, because its
            // ResultSteps are passed on without a null check.
            var session = this.Session;

            // CreateSummaryTree already stores the new root in RootNode; the assignment here
            // stores the same object again before returning it.
            this.RootNode = this.CreateSummaryTree(session.Protocol.ResultSteps);
            return this.RootNode;
        }

        /// <summary>
        /// Exports the excel workbook.
        /// </summary>
        /// <param name="reportType">Type of the report.</param>
        /// <param name="stepId">The step identifier.</param>
        /// <param name="exportList">if set to <c>true</c> [export list].</param>
        public async void ExportViewResults(ExportCommand reportType, Guid stepId, bool exportList)
        {
            // The method is async void, so callers cannot await it. IsGeneratingReport is set here
            // and cleared at the end, after whichever branch runs.
            var svm = this._sessionExecutor as SessionViewModel;
            if (svm != null)
            {
                svm.IsGeneratingReport = true;
                // The session XML is refreshed for the requested step before any export data is
                // built, so the XmlData captured in GetExportData is read after this call.
                svm.UpdateSessionXmlData(stepId);
            }

            if (reportType == ExportCommand.ExportExcelWorkbook)
            {
                // We save the user put in a temporary export file to guarantee the
                // calculationdata of a measurement calculation does not get
                // lost and allow a correct recalculation
                await this.SessionFacade.UpdateTemporarySession(this._session);

                // With exportView true, GetExportData ignores the tree selection and builds a
                // single CalculationData request for stepId. It returns null after showing its own
                // message when the request fails.
                var exportdata = await this.GetExportData(reportType, exportView: true, stepId: stepId, exportList: exportList);

                // The timestamp runs down to seven fractional-second digits, so two exports
                // started in quick succession get different temporary file names.
                var ticks = DateTime.Now.ToString("MMM ddd d yyyy HH-mm-ss-fffffff");
                var temporaryExportFilePath = Path.GetTempPath() + "temporarySkanitExport " + ticks + ".xlsx";
                if (exportdata != null)
                {
                    // A non-empty path with usable characters skips the save dialog.
                    // temporaryExportFile keeps _exportFolder unchanged, and openAfterSave keeps
                    // its default of true, so the workbook is opened after writing.
                    this.SaveAs(reportType, temporaryExportFilePath, temporaryExportFile: true);
                }
            }
            else
            {
                // Every other report type is handed to the injected export callback with an empty
                // file name, false, the step id, the list flag and no template name.
                this._exportReport(reportType, string.Empty, false, stepId, exportList, null);
            }

            if (svm != null)
            {
                svm.IsGeneratingReport = false;
            }
        }

        /// <summary>
        /// Gets the export data.
        /// </summary>
        /// <param name="reportType">Type of the report.</param>
        /// <param name="exportView">if set to <c>true</c> [export view].</param>
        /// <param name="stepId">The step identifier.</param>
        /// <param name="exportList">if set to <c>true</c> [export list].</param>
        /// <param name="templateFileName">Name of the template file.</param>
        /// <returns>The export data.</returns>
        public async Task<ExportData> GetExportData(ExportCommand reportType, bool exportView = false,  Guid stepId = default(Guid), bool exportList = false, string templateFileName = null)
        {
            // Requests are built in one of three ways: one CalculationData request for a view
            // export, one ResultExport request with an empty id for a detailed result, or one
            // request per checked non-section node of the report section tree.
            var reports = new List<ReportExportType>();

            // Set only when no step id is given, the executor is a SessionViewModel and a checked
            // node exports calculation or kinetics data. It makes the summary refresh before the
            // facade is asked for data.
            var calculateNeeded = false;

            if (!exportView)
            {
                if (reportType == ExportCommand.ExportDetailedResult)
                {
                    // A detailed result export ignores the section tree, so the executed-session
                    // check below never applies to it.
                    reports.Add(new ReportExportType() { Type = ExportReportType.ResultExport, ResultGuid = Guid.Empty });
                }
                else
                {
                    // With no root node the list stays empty and the method ends in the
                    // no-selection message.
                    if (this.RootNode != null)
                    {
                        // Recursive approach to Flatten all children and subchildren etc.
                        var flattened = this.Flatten(this.RootNode.ReportSections.First().Children);

                        // create a list of Guid-OptionName pairs for the export
                        foreach (var node in flattened.Where(x => x.IsChecked == true))
                        {
                            // Section nodes only group other nodes and produce no request, but
                            // they still pass through the executed-session check below.
                            if (node.ExportType != ExportReportType.Section)
                            {
                                // The times flag is inverted for TransferFluorescence nodes only.
                                // For example, IsWithTimesExport true gives ExportTimes false for
                                // that type and true for any other type.
                                var withTimes = node.ReportExportType == ReportSummaryType.TransferFluorescence
                                                    ? !node.IsWithTimesExport
                                                    : node.IsWithTimesExport;
                                ReportExportType reportExportType;
                                // Only when no step id is given does each calculation or kinetics
                                // node trigger a refresh for its own id. XmlData is read just
                                // after that call, in the initializer below.
                                if (stepId == default(Guid))
                                {
                                    var svm = this._sessionExecutor as SessionViewModel;
                                    if (svm != null)
                                    {
                                        if (node.ExportType == ExportReportType.CalculationData || node.ExportType == ExportReportType.KineticsData)
                                        {
                                            calculateNeeded = true;
                                            svm.UpdateSessionXmlData(node.Id);
                                        }
                                    }
                                }

                                reportExportType = new ReportExportType()
                                {
                                    Type = node.ExportType,
                                    ResultGuid = node.Id,
                                    ExportTimes = withTimes,
                                    ExportRows = node.IsRowExport,
                                    XmlData = this._session.XmlData
                                };
                                // Luminescence steps always export as a list, whatever the node's
                                // list setting is.
                                if (node.Type == StepType.Luminescence)
                                {
                                    reportExportType.ExportList = true;
                                }
                                else
                                {
                                    reportExportType.ExportList = node.IsListExport;
                                }

                                reports.Add(reportExportType);
                            }

                            // A checked Section, kinetics or calculation node requires the session
                            // to be executed or aborted. Otherwise a message is shown on the
                            // dispatcher and the whole export returns null, discarding the
                            // requests already built.
                            if (node.ExportType == ExportReportType.Section || node.ExportType == ExportReportType.KineticsData || node.ExportType == ExportReportType.CalculationData)
                            {
                                if (!this._session.IsExecuted && !this._session.IsAborted)
                                {
                                    DispatcherHelper.Execute(() =>
                                        {
                                            DXMessageBox.Show(SessionModule.ExportSessionNotExecuted, SessionModule.ExportSessionNotExecutedTitle, MessageBoxButton.OK, MessageBoxImage.Stop);
                                        });

                                    return null;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A view export takes the step id and list flag from the caller, not from any tree
                // node.
                reports.Add(new ReportExportType() { Type = ExportReportType.CalculationData, ResultGuid = stepId, ExportList = exportList, XmlData = this._session.XmlData });
            }

            // An empty list, from no checked nodes or no root node, shows the no-selection message
            // instead of calling the facade.
            if (reports.Count > 0)
            {
                try
                {
                    if (calculateNeeded)
                    {
                        // UpdateSummaryIfNeeded returns a completed task when the summary is not
                        // stale, so this await costs nothing in that case.
                        await this.UpdateSummaryIfNeeded();
                    }

                    // The result is cached for Save and SaveAs. If the refresh or the request
                    // throws, the exception is logged and shown, null is returned, and _exportData
                    // keeps whatever value it held before.
                    this._exportData = await this.SessionFacade.GetExportData(this._session, reports, this.GetUIDataToExport(), reportType, templateFileName);
                }
                catch (Exception exp)
                {
                    this._writeExceptionToLog(exp);
                    DispatcherHelper.Execute(
                        () =>
                            {
                                DXMessageBox.Show(SessionModule.ExportResultsException, SessionModule.ExportExceptionTopic, MessageBoxButton.OK, MessageBoxImage.Stop);
                            });
                    return null;
                }

                // The recalculation runs outside the try block, so an exception from it reaches
                // the caller instead of the logged message path.
                await ((ISessionFacade)this.SessionFacade).RecalculateResults(this._session, Guid.Empty, true, false);

                return this._exportData;
            }
            else
            {
                DispatcherHelper.Execute(() =>
                    {
                        DXMessageBox.Show(SessionModule.ExportNoSelection, SessionModule.ExportNoSelectionTitle, MessageBoxButton.OK, MessageBoxImage.Stop);
                    });

                return null;
            }
        }

        /// <summary>
        /// Saves the specified report type.
        /// </summary>
        /// <param name="reportType">Type of the report.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="openAfterSave">if set to <c>true</c> [open after save].</param>
        public void Save(ExportCommand reportType, string fileName = "", bool openAfterSave = true)
        {
            // Only ExportSession is handled here; any other report type returns without writing.
            // _exportData must already hold a result from GetExportData, because it is
            // dereferenced without a null check.
            var success = false;

            if (reportType == ExportCommand.ExportSession)
            {
                // A failed export with a blank message returns without showing anything.
                if (!this._exportData.Success)
                {
                    DispatcherHelper.Execute(() =>
                    {
                        if (!string.IsNullOrWhiteSpace(this._exportData.Message))
                        {
                            DXMessageBox.Show(this._exportData.Message, SessionModule.ExportExceptionTopic, MessageBoxButton.OK, MessageBoxImage.Stop);
                        }
                    });
                    return;
                }

                // MemoryStream.WriteTo copies the whole underlying buffer whatever the position,
                // so the full session bytes are written.
                using (var stream = new MemoryStream(this._exportData.SessionExportData))
                {
                    stream.Position = 0;
                    try
                    {
                        // FileMode.Create replaces an existing file of that name.
                        using (var outStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                        {
                            stream.WriteTo(outStream);
                            success = true;
                        }
                    }
                    catch (Exception)
                    {
                        DispatcherHelper.Execute(() =>
                        {
                            DXMessageBox.Show(SessionModule.ExportException, SessionModule.ExportExceptionTopic, MessageBoxButton.OK, MessageBoxImage.Stop);
                        });
                    }
                }

                // The non-short-circuit & gives the same result as && for two bools here. The file
                // opens in its shell default application only after a successful write.
                if (openAfterSave & success)
                {
                    Process.Start(fileName);
                }
            }
        }

        /// <summary>
        /// Save the specified report as ...
        /// </summary>
        /// <param name="reportType">Type of the report.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="autoSave">If set to <c>true</c>, the method does not ask the user for how to proceed but auto saves.</param>
        /// <param name="openAfterSave">if set to <c>true</c> [open after save].</param>
        /// <param name="temporaryExportFile">if set to <c>true</c> [temporary export file].</param>
        public void SaveAs(ExportCommand reportType, string filename = "", bool autoSave = false, bool openAfterSave = true, bool temporaryExportFile = false)
        {
            // Report types not listed keep an empty filter, so the dialog for them shows no
            // file-type choice.
            var filter = string.Empty;
            var success = false;

            switch (reportType)
            {
                case ExportCommand.ExportExcelWorkbook:
                    filter = "Excel Workbook (*.xlsx)|*.xlsx";
                    break;
                case ExportCommand.ExportPdf:
                case ExportCommand.ExportDetailedResult:
                    filter = "Portable Document Format (*.pdf)|*.pdf";
                    break;
                case ExportCommand.ExportSessionXml:
                    filter = "XML Data (*.xml)|*.xml";
                    break;
                case ExportCommand.ExportTransferData:
                    filter = "Text files (*.txt)|*.txt";
                    break;
            }

            // The suggested name is the session name without its extension; the dialog is only
            // shown if the check below requires it.
            var saveFiledialog = new SaveFileDialog { Filter = filter, RestoreDirectory = false, FileName = Path.GetFileNameWithoutExtension(this._session.Name) };
            // A caller-supplied name is used as given unless it contains both an invalid file-name
            // character and an invalid path character. For example, a full path with a drive colon
            // and backslashes has invalid file-name characters but no invalid path characters, so
            // it is written directly.
            if (string.IsNullOrEmpty(filename) || (!string.IsNullOrEmpty(filename) && filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 && filename.IndexOfAny(Path.GetInvalidPathChars()) >= 0))
            {
                // ShowDialog returns a nullable bool; cancelling gives false, the name becomes
                // empty and nothing is written.
                if (saveFiledialog.ShowDialog().Value)
                {
                    filename = saveFiledialog.FileName;
                }
                else
                {
                    filename = string.Empty;
                }

                // The same character check applies to the name chosen in the dialog; a rejected
                // name is cleared and a message is shown.
                if (!string.IsNullOrEmpty(filename) && filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 && filename.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    filename = string.Empty;
                    DispatcherHelper.Execute(() =>
                        {
                            DXMessageBox.Show(SessionModule.FilenameInvalid, SessionModule.ExportExceptionTopic, MessageBoxButton.OK, MessageBoxImage.Stop);
                        });
                }
            }

            // An empty name at this point means the dialog was cancelled or the name was rejected,
            // and the method ends without writing.
            if (!string.IsNullOrEmpty(filename))
            {
                // Temporary exports, such as the workbook in ExportViewResults, do not move the
                // remembered export folder.
                if (!temporaryExportFile)
                {
                    this._exportFolder = Path.GetDirectoryName(filename);
                }

                switch (reportType)
                {
                    case ExportCommand.ExportExcelWorkbook:
                    case ExportCommand.ExportDetailedResult:
                    case ExportCommand.ExportPdf:
                        // Workbook, detailed-result and PDF exports are binary and are written
                        // verbatim from the cached bytes.
                        using (var stream = new MemoryStream(this._exportData.SessionExportData))
                        {
                            stream.Position = 0;
                            try
                            {
                                using (var outStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                                {
                                    stream.WriteTo(outStream);
                                    success = true;
                                }
                            }
                            catch (Exception)
                            {
                                DispatcherHelper.Execute(() =>
                                    {
                                        DXMessageBox.Show(SessionModule.ExportException, SessionModule.ExportExceptionTopic, MessageBoxButton.OK, MessageBoxImage.Stop);
                                    });
                                // After a failed write the method calls itself with no file name,
                                // which reopens the dialog with the defaults: no auto-save, open
                                // after save and not temporary. This repeats until a write
                                // succeeds or the user cancels.
                                this.SaveAs(reportType);
                            }
                        }

                        // success stays false when the write failed, so this call opens nothing;
                        // any file written by the retry is opened by that retry.
                        if (openAfterSave & success)
                        {
                            Process.Start(filename);
                        }

                        break;

                    case ExportCommand.ExportSessionXml:
                        // Appending happens only with auto-save, an AlwaysAppend write option on
                        // the root node and an existing file. Every other case overwrites the
                        // file. RootNode must exist here.
                        if (autoSave && (this.RootNode.WriteOption == SaveOptions.AlwaysAppend) && File.Exists(filename))
                        {
                            try
                            {
                                var existingXmlDocument = XDocument.Load(filename);
                                using (var stream = new MemoryStream(this._exportData.SessionExportData))
                                {
                                    var newXmlDocument = XDocument.Load(stream);

                                    // Merge new session into existing Sessions file
                                    var element = existingXmlDocument.Element("Sessions");
                                    // Each top-level child of the new document's root is moved
                                    // under the existing document's root when that root is named
                                    // Sessions. If it is named otherwise, element is null, Add
                                    // throws, and the catch below reports the failure.
                                    foreach (var sessionElement in newXmlDocument.Root.Elements())
                                    {
                                        element.Add(sessionElement);
                                    }

                                    // The merged document replaces the whole file.
                                    existingXmlDocument.Save(filename);
                                }

                                if (openAfterSave)
                                {
                                    Process.Start(filename);
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure while loading, merging or saving shows the append
                                // error; the file is only changed if Save had already completed.
                                DispatcherHelper.Execute(() =>
                                    {
                                        DXMessageBox.Show(SessionModule.ExportAppendException, SessionModule.ExportExceptionTopic, MessageBoxButton.OK, MessageBoxImage.Stop);
                                    });
                            }
                        }
                        else
                        {
                            // Without appending, the cached bytes replace any existing file.
                            File.WriteAllBytes(filename, this._exportData.SessionExportData);
                            if (openAfterSave)
                            {
                                Process.Start(filename);
                            }
                        }

                        break;

                    case ExportCommand.ExportTransferData:
                        // This append path has no try block, so file errors reach the caller.
                        if (autoSave && (this.RootNode.WriteOption == SaveOptions.AlwaysAppend) && File.Exists(filename))
                        {
                            var fileLines = File.ReadAllText(filename);
                            using (var stream = new MemoryStream(this._exportData.SessionExportData))
                            {
                                using (var reader = new StreamReader(stream))
                                {
                                    // StreamReader decodes the new bytes, detecting a byte order
                                    // mark and otherwise reading them as UTF-8. For example,
                                    // existing text "A" and new text "B" give the file "A\nB".
                                    fileLines += "\n" + reader.ReadToEnd();
                                    File.WriteAllText(filename, fileLines);
                                    if (openAfterSave)
                                    {
                                        Process.Start(filename);
                                    }
                                }
                            }
                        }
                        else
                        {
                            File.WriteAllBytes(filename, this._exportData.SessionExportData);
                            if (openAfterSave)
                            {
                                Process.Start(filename);
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Called when export is ready.
        /// </summary>
        /// <returns>
        /// The event handler.
        /// </returns>
        public EventHandler<GenericEvent<byte[]>> OnExportReady()
        {
            // Writes a trace line to the console and returns no handler.
            Console.WriteLine("OnExportReady()");
            return null;
        }

        /// <summary>
        /// Excels the verify.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The task.</returns>
        public async Task ExcelVerify(string fileName)
        {
            // _verificationStream must already be loaded by ValidateExcelVerify; its full byte
            // content is sent as the template together with the UI export settings.
            var bookdata = await this.SessionFacade.ExportVerificationResults(this._session, this.GetUIDataToExport(), this._verificationStream.ToArray());
            var appendedFileName = string.Empty;

            var ticks = DateTime.Now.ToString("MMM ddd d yyyy HH-mm-ss");

            // The comparison is ordinal and case-sensitive, so only a lowercase ".xltx" extension
            // is converted. For example, "Check.xltx" becomes "Check " plus the timestamp plus
            // ".xlsx".
            if (string.Compare(Path.GetExtension(fileName), ".xltx") == 0)
            {
                appendedFileName = fileName.Substring(0, fileName.Length - 5) + " " + ticks + ".xlsx";
            }
            else
            {
                // Any other name is used unchanged, so an existing file at that path is replaced
                // when the book is written.
                appendedFileName = fileName;
            }

            using (var bookStream = new MemoryStream(bookdata))
            {
                bookStream.Position = 0;
                // A non-empty name means SaveExcelVerify writes without showing its dialog.
                this.SaveExcelVerify(bookStream, appendedFileName);
            }
        }

        /// <summary>
        /// Gets the report section selection list.
        /// </summary>
        /// <returns>
        /// The report section selection list.
        /// </returns>
        public List<Tuple<ExportReportType, bool, bool, bool, bool, StepType>> GetReportSectionSelectionList()
        {
            // Uses the same depth-first order as the export request list, so entry positions match
            // the flattened section tree.
            var result = new List<Tuple<ExportReportType, bool, bool, bool, bool, StepType>>();
            var list = this.Flatten(this.RootNode.ReportSections.First().Children);

            foreach (var node in list)
            {
                // An unset three-state check box (IsChecked null) is reported as unchecked.
                result.Add(new Tuple<ExportReportType, bool, bool, bool, bool, StepType>(node.ExportType, node.IsChecked.HasValue ? node.IsChecked.Value : false, node.IsListExport, node.IsWithTimesExport, node.IsRowExport, node.Type));
            }

            return result;
        }

        /// <summary>
        /// Prints the export now.
        /// </summary>
        /// <returns>
        /// Was export printed
        /// </returns>
        public bool PrintExportNow()
        {
            var printed = false;

            var ticks = DateTime.Now.ToString("MMM ddd d yyyy HH-mm-ss-fffffff");
            // The .xps extension decides which shell verbs are found below, even though the export
            // command passed to SaveAs is ExportPdf.
            var temporaryExportFilePath = Path.GetTempPath() + "temporarySkanitExport " + ticks + ".xps";
            // The cached Print export (an XPS document) is written without opening it. It is printed
            // through the shell's "Print" verb for .xps files, when one is registered.
            this.SaveAs(ExportCommand.ExportPdf, temporaryExportFilePath, openAfterSave: false);

                // ProcessStartInfo.Verbs lists the shell verbs registered for the file's
                // extension, so this check depends on the machine's file associations.
                var psi = new ProcessStartInfo();
                psi.FileName = temporaryExportFilePath;

                if (psi.Verbs.FirstOrDefault(x => string.Compare(x, "Print", StringComparison.Ordinal) == 0) != null)
                {
                    psi.Verb = "Print";
                    psi.CreateNoWindow = true;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;

                    var printProcess = new Process();
                    
                    printProcess.StartInfo = psi;
                    
                    // Start returns true when it starts a new process; the wait is capped at 10000
                    // milliseconds, ten seconds.
                    if (printProcess.Start() && !printProcess.HasExited)
                    {
                        printProcess.WaitForExit(10000);
                    }

                    printProcess.EnableRaisingEvents = true;

                    try
                    {
                        // CloseMainWindow returns false when there is no main window to close, in
                        // which case the process is killed. Errors from either call, for example
                        // once the process has exited, are ignored.
                        if (!printProcess.CloseMainWindow())
                        {
                            printProcess.Kill();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    printProcess.Close();

                    // printed means a Print verb was registered and started; it does not confirm
                    // that printing finished.
                    printed = true;

                }

            // False when no Print verb is registered for .xps files; the temporary file stays in
            // the temp folder either way.
            return printed;
        }

        /// <summary>
        /// Called when [node renamed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TreeNodeEventArgs"/> instance containing the event data.</param>
        public void OnNodeRenamed(object sender, TreeNodeEventArgs e)
        {
            // Renaming a protocol or result step marks the summary stale, so the next activation
            // or calculation-data export regenerates it.
            if ((e.Node is IProtocolStepViewModel) || (e.Node is IResultStepViewModel))
            {
                this._updateSummary = true;
            }
        }

        /// <summary>
        ///     On session property updated
        /// </summary>
        protected override void OnSessionUpdated()
        {
            // The export right is recomputed on every session update; CanExportSession, called by
            // the ribbon, returns false until this first runs.
            this._session = this.Session;
            this._canExportSession = this._authorization.HasRightsForAny(Activity.Export);

            // RootNode must exist, so CreateTree has to run before the first session update
            // reaches this method.
            this.RootNode.Session = this._session;

            // Verification sessions re-check the workbook named on the root node each time the
            // session changes.
            if (this._session.Verification)
            {
                this.ValidateExcelVerify(this.RootNode.VerificationFileName);
            }
        }

        /// <summary>
        /// Sets the protocol step node running. Not supported by the summary tree.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        protected override void SetProtocolStepNodeRunning(Guid id)
        {
            throw new NotSupportedException();
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Saves the excel verify.
        /// </summary>
        /// <param name="bookStream">The book stream.</param>
        /// <param name="newFileName">New name of the file.</param>
        private void SaveExcelVerify(MemoryStream bookStream, string newFileName = "")
        {
            // A given name is written without a dialog; an empty name opens the dialog, and
            // cancelling leaves filename empty so nothing is written.
            var filename = newFileName;
            var saveFiledialog = new SaveFileDialog { Filter = "Excel Workbook (*.xlsx)|*.xlsx", RestoreDirectory = false, FileName = newFileName };
            if (string.IsNullOrEmpty(newFileName))
            {
                if (saveFiledialog.ShowDialog().Value)
                {
                    filename = saveFiledialog.FileName;
                }
            }

            if (!string.IsNullOrEmpty(filename))
            {
                this._exportFolder = Path.GetDirectoryName(filename);
                try
                {
                    using (var outStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    {
                        bookStream.WriteTo(outStream);
                    }

                    // The written workbook is opened in its shell default application.
                    Process.Start(filename);
                }
                catch (Exception)
                {
                    DispatcherHelper.Execute(() =>
                    {
                        DXMessageBox.Show(SessionModule.ExportException, SessionModule.ExportExceptionTopic, MessageBoxButton.OK, MessageBoxImage.Stop);
                    });
                    // The retry passes no name and so opens the dialog again. The same stream can
                    // be written again because WriteTo copies the whole buffer whatever its
                    // position.
                    this.SaveExcelVerify(bookStream);
                }
            }
        }

        /// <summary>
        /// Flattens the specified e.
        /// </summary>
        /// <param name="e">Children of the Root record.</param>
        /// <returns>The flattened list</returns>
        private IList<ReportSectionSelectionViewModel> Flatten(IList<ReportSectionSelectionViewModel> e)
        {
            // Depth-first pre-order: each node comes before its children. For example, A with
            // children A1 and A2, followed by B, flattens to A, A1, A2, B.
            var result = new List<ReportSectionSelectionViewModel>();

            foreach (var rssvm in e)
            {
                result.Add(rssvm);
                if (rssvm.Children.Count() > 0)
                {
                    var childResult = this.Flatten(rssvm.Children);
                    result.AddRange(childResult.ToList());
                }
            }

            return result;
        }

        /// <summary>
        ///     Creates the summary tree.
        /// </summary>
        /// <param name="resultSteps">The results steps.</param>
        /// <returns>Summary root node view model</returns>
        private SummaryRootViewModel CreateSummaryTree(IList<ResultStep> resultSteps)
        {
            // Creating the tree again disposes the ribbon built by the previous call before a new
            // one replaces it.
            if (this._ribbon != null)
            {
                this._ribbon.Dispose();
            }

            // The ribbon receives this manager's CreateNode, CanAddNode and CanExportSession
            // methods as callbacks, plus the injected export callback.
            this._ribbon = SummaryRibbonCategory.GetCategoryViewModel(this.CreateNode, this.CanAddNode, this.CanExportSession, this._exportReport);

            // The root node gets ValidateExcelVerify as a callback, which reloads and re-checks
            // the verification file when it is called with a file name.
            this.RootNode = new SummaryRootViewModel(this.SessionFacade, this.Session, this.ViewId, this.ValidateExcelVerify, this._authorization) { Name = SessionModule.SummaryHeader, OnSelected = this.OnNodeSelected, Ribbon = this._ribbon };

            var svm = this._sessionExecutor as SessionViewModel;
            if (svm != null)
            {
                // Only a SessionViewModel executor supplies the XML refresh delegate; any other
                // executor leaves it unset on the root.
                this.RootNode.SessionXmlDataUpdate = svm.UpdateSessionXmlData;
            }

            // The summary node is the only child added here, so CanAddNode later refuses a second
            // node of its summary type.
            this.CreateSummaryNode();

            return this.RootNode;
        }

        /// <summary>
        /// Determines whether this instance can add the node.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if this instance can add the node; otherwise, <c>false</c>.</returns>
        private bool CanAddNode(SummaryNodeType type)
        {
            // At most one child of each summary type is allowed; an existing child with the same
            // SummaryType blocks another one.
            if (this.RootNode.Children.Any(p => p.SummaryType == type))
            {
                // only one stage of each type allowed
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Creates the Node.
        /// </summary>
        /// <param name="type">Finding Type.</param>
        private void CreateNode(SummaryNodeType type)
        {
        }

        /// <summary>
        /// Gets the ui data to export.
        /// </summary>
        /// <returns>UI Strings for Export and datetime in culture</returns>
        private ReportExportUiData GetUIDataToExport()
        {
            // Number formats and laboratory details come from the application settings singleton
            // at the time of each export.
            var settings = ApplicationSettingsSingleton.Instance.ApplicationSettings;

            // _summaryNode must exist, so CreateTree has to run before any export or verification
            // call builds this data.
            return new ReportExportUiData
            {
                ApplicationName = PlatformVariables.ApplicationNameMediumLong,
                ApplicationVersion = PlatformVariables.ApplicationVersionLong,
                PhotometricDataNumberFormat = settings.PhotometricDataNumberFormat,
                AlphaScreenDataNumberFormat = settings.AlphaScreenDataNumberFormat,
                FluorometricDataNumberFormat = settings.FluorometricDataNumberFormat,
                LuminescenceDataNumberFormat = settings.LuminescenceDataNumberFormat,
                TrfDataNumberFormat = settings.TrfDataNumberFormat,
                CalculatedDataNumberFormat = settings.CalculatedDataNumberFormat,
                CalculatedDataNumberFormatType = settings.CalculatedDataNumberFormatType,
                LaboratoryAddress = settings.LaboratoryAddress,
                LaboratoryEmail = settings.LaboratoryEmail,
                LaboratoryName = settings.LaboratoryName,
                LaboratoryPhoneNumber = settings.LaboratoryPhoneNumber,
                OpticalResponseCompensation = settings.OpticalResponseCompensation,
                SummaryLayout = this._summaryNode.CurrentSummaryLayout
            };
        }

        /// <summary>
        ///     Determines whether this instance can export file.
        /// </summary>
        /// <returns><c>true</c> if this instance can export file; otherwise, false.</returns>
        private bool CanExportSession()
        {
            // Reads the value cached by OnSessionUpdated rather than querying the authorization on
            // each ribbon check.
            return this._canExportSession;
        }

        /// <summary>
        /// Validates the excel verify.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        private async void ValidateExcelVerify(string fileName)
        {
            // This is async void, so callers cannot wait for the result; VerificationFileValid
            // changes when the facade answers.
            if (!string.IsNullOrEmpty(fileName))
            {
                // The previous stream is released before a new file is read, so at most one
                // verification buffer is held.
                if (this._verificationStream != null)
                {
                    this._verificationStream.Close();
                    this._verificationStream.Dispose();
                }

                // Null means the read failed and a message was already shown;
                // VerificationFileValid then keeps its previous value.
                this._verificationStream = this.VerificationStream(fileName);

                if (this._verificationStream != null)
                {
                    try
                    {
                        // The facade checks the workbook bytes against the session's loaded path;
                        // any exception marks the file invalid and shows the exception text.
                        this.VerificationFileValid = await this.SessionFacade.VerifyExcelFile(this._session.GetLoadedPath(), this._verificationStream.ToArray());
                    }
                    catch (Exception exp)
                    {
                        this.VerificationFileValid = false;
                        // This message box is shown directly instead of through DispatcherHelper,
                        // unlike the other messages in this class.
                        DXMessageBox.Show(exp.Message, SessionModule.VerificationErrorCaption, MessageBoxButton.OK, MessageBoxImage.Stop);
                        return;
                    }

                    if (this.VerificationFileValid)
                    {
                        var svm = this._sessionExecutor as SessionViewModel;
                        if (svm != null)
                        {
                            // A valid file lets the session view model refresh its active main
                            // button.
                            svm.UpdateActiveMainButton();
                        }
                    }
                    else
                    {
                        DispatcherHelper.Execute(() =>
                            {
                                DXMessageBox.Show(SessionModule.VerificationErrorMessage, SessionModule.VerificationErrorCaption, MessageBoxButton.OK, MessageBoxImage.Stop);
                            });
                    }
                }
            }
            else
            {
                // An empty or null file name marks the verification file invalid without reading
                // anything.
                this.VerificationFileValid = false;
            }
        }

        /// <summary>
        /// Verifications the stream.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The verification stream.</returns>
        private MemoryStream VerificationStream(string fileName)
        {
            // The whole file is copied into memory; the stream is left positioned at its end, and
            // callers read it with ToArray, which ignores the position.
            var ms = new MemoryStream();

            try
            {
                using (var file = File.OpenRead(fileName))
                {
                    file.CopyTo(ms);
                }
            }
            catch (Exception)
            {
                DispatcherHelper.Execute(() =>
                    {
                        DXMessageBox.Show(SessionModule.ExportException, SessionModule.ExportExceptionTopic, MessageBoxButton.OK, MessageBoxImage.Stop);
                    });
                // Read failures show the generic export error and return null instead of a partial
                // stream.
                return null;
            }

            return ms;
        }

        /// <summary>
        /// Creates the summary node.
        /// </summary>
        private void CreateSummaryNode()
        {
            // Each call creates a fresh node with a new id and subscribes to its activation, which
            // Dispose later detaches.
            this._summaryNode = new SummaryNodeViewModel(this.ViewId);

            this._summaryNode.SummaryNodeActivated += this.OnSummaryNodeActivated;

            this._summaryNode.Id = Guid.NewGuid();
            this._summaryNode.Parent = this.RootNode;
            this._summaryNode.Ribbon = this.RootNode.Ribbon;
            this._summaryNode.OnSelected = this.OnNodeSelected;
            this._summaryNode.IsSummaryChild = true;
            // Null when the executor is not a SessionViewModel.
            this._summaryNode.SessionViewModel = this.SessionViewModel;

            this.RootNode.Children.Add(this._summaryNode);
        }

        /// <summary>
        /// Called when [results recalculated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GenericEvent{RecalculateResponse}"/> instance containing the event data.</param>
        private void OnResultsRecalculated(object sender, GenericEvent<RecalculateResponse> e)
        {
            // Recalculations of a session that has not been executed are ignored and do not mark
            // the summary stale.
            if (!this.Session.IsExecuted)
            {
                return;
            }

            this._summaryNode.CalculationResultsReceived();

            // A selected summary node is regenerated at once; otherwise only the stale flag and
            // result tree are stored for a later activation or export.
            if (this._summaryNode.IsSelected)
            {
                this._summaryNode.IsGeneratingSummary = true;

                //// Update the wait indicator
                var svm = this._sessionExecutor as SessionViewModel;
                if (svm != null)
                {
                    svm.IsWaitIndicatorVisible = this._summaryNode.IsGeneratingSummary;
                    svm.WaitIndicatorText = AppWpf_UI_Common.GeneratingSummary;
                }

                // The handler is attached per request and removed by OnSummaryReceived, so each
                // request delivers exactly one response to this manager.
                this._sessionFacade.GetSummaryEvent += this.OnSummaryReceived;
                this._resultTree = e.Result.ResultTree;
                // The returned task is not awaited here; the summary arrives through
                // GetSummaryEvent.
                this._sessionFacade.GetSummary(this.Session, e.Result.ResultTree);
            }
            else
            {
                // The result tree is kept so a deferred request in OnSummaryNodeActivated or
                // UpdateSummaryIfNeeded uses the latest recalculation.
                this._updateSummary = true;
                this._resultTree = e.Result.ResultTree;
            }
        }

        /// <summary>
        /// Gets the summary.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GenericEvent{SummaryResponse}"/> instance containing the event data.</param>
        private void OnSummaryReceived(object sender, GenericEvent<SummaryResponse> e)
        {
            // The handler is removed before anything else, so it runs once per request even when
            // the summary node no longer exists.
            this._sessionFacade.GetSummaryEvent -= this.OnSummaryReceived;

            if (this._summaryNode == null)
            {
                return;
            }

            var summaryResponse = e.Result;

            this._summaryNode.Update(summaryResponse);

            this._summaryNode.IsGeneratingSummary = false;

            //// Update the wait indicator
            var svm = this._sessionExecutor as SessionViewModel;
            if (svm != null)
            {
                svm.IsWaitIndicatorVisible = this._summaryNode.IsGeneratingSummary;
            }

            // Clearing the flag stops the next activation or export from requesting the same
            // summary again.
            this._updateSummary = false;
        }

        /// <summary>
        /// Called when [summary node activated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnSummaryNodeActivated(object sender, EventArgs e)
        {
            if (this._summaryNode != null)
            {
                // IsBusy is cleared on every activation, including when no regeneration follows.
                this._summaryNode.IsBusy = false;
            }

            // Nothing is requested unless a recalculation or rename marked the summary stale.
            if (this._summaryNode == null || !this._updateSummary)
            {
                return;
            }

            this._summaryNode.IsGeneratingSummary = true;

            //// Update the wait indicator
            var svm = this._sessionExecutor as SessionViewModel;
            if (svm != null)
            {
                svm.IsWaitIndicatorVisible = this._summaryNode.IsGeneratingSummary;
                svm.WaitIndicatorText = AppWpf_UI_Common.GeneratingSummary;
            }

            this._sessionFacade.GetSummaryEvent += this.OnSummaryReceived;
            // The stored result tree from the last recalculation is used, and the response is
            // handled in OnSummaryReceived like an immediate request.
            this._sessionFacade.GetSummary(this.Session, this._resultTree);
        }

        /// <summary>
        /// Updates the summary if needed.
        /// </summary>
        /// <returns>Task to await</returns>
        private Task UpdateSummaryIfNeeded()
        {
            // A completed task is returned when nothing is stale, so awaiting it continues at
            // once.
            if (this._summaryNode == null || !this._updateSummary)
            {
                return Task.FromResult(false);
            }

            // This path does not use GetSummaryEvent; it blocks on the facade task inside a
            // separate task and applies the response directly.
            var t = new Task(() =>
                {
                    this._summaryNode.IsBusy = true;

                    var summaryResponse = this._sessionFacade.GetSummary(this.Session, this._resultTree).Result;

                    this._summaryNode.Update(summaryResponse);

                    this._summaryNode.IsBusy = false;
                    this._updateSummary = false;
                });
            // The task is created cold and started here, so the caller awaits work that is already
            // running.
            t.Start();
            return t;
        }

        #endregion Methods
    }
}
