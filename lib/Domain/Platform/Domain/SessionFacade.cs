using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain.Filters;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The session services of the platform: saving, the domain managers and rules of a session, reports.
    /// </summary>
    public interface ISessionFacade : IFacade
    {
        /// <summary>Raised after the temporary copy of the session was updated.</summary>
        event EventHandler<Session> TemporarySessionUpdated;

        /// <summary>Raised after a save.</summary>
        event EventHandler<GenericEvent<RetValSessionBoolString>> UpdateSessionEvent;

        /// <summary>Raised when a saved session was renamed.</summary>
        event EventHandler<Session> SessionUpdated;

        /// <summary>Raised by <see cref="DirtyCheck"/>.</summary>
        event EventHandler<object> DirtyCheckEvent;

        /// <summary>Raised when the facade caught an exception.</summary>
        event EventHandler<ExceptionEvent> ExceptionCaught;

        /// <summary>Gets or sets the session the facade works for.</summary>
        Guid AttachedSessionId { get; set; }

        /// <summary>Puts the session on the list of recent sessions.</summary>
        void UpdateRecentSession(Session session);

        /// <summary>Saves the session to its loaded path with an audit trail entry.</summary>
        Task<RetValSessionBoolString> UpdateSession(Session session, string comment, AuditTrailActionType action = AuditTrailActionType.SessionSaved);

        /// <summary>Saves the session under another path.</summary>
        Task<RetValSessionBoolString> SessionSaveAs(Session session, string comment, string path);

        /// <summary>Saves a copy of the executed session as a new, not executed session.</summary>
        Task<RetValSessionBoolString> SessionSaveAsNew(Session session, string comment, string path);

        /// <summary>Keeps a temporary copy of the session for recovery.</summary>
        Task UpdateTemporarySession(Session session);

        /// <summary>Releases the file of a session that is closed.</summary>
        void TryReleaseSession(string path);

        /// <summary>Asks the views to refresh their dirty state; raises <see cref="DirtyCheckEvent"/>.</summary>
        void DirtyCheck();

        /// <summary>Returns the application settings.</summary>
        Task<ApplicationSettings> GetApplicationSettings();

        /// <summary>Returns the plate layout manager of the session.</summary>
        ILayoutManager GetLayoutManager();

        /// <summary>Returns the protocol rules of the session's instrument.</summary>
        IProtocolRules GetProtocolRules(Session session);

        /// <summary>Returns the manager that edits the protocol steps.</summary>
        IStepManager GetProtocolManager(Protocol protocol, IProtocolRules rules);

        /// <summary>Returns the result rules of the session.</summary>
        IResultRules GetResultRules(Session session);

        /// <summary>Returns the manager that edits the result steps.</summary>
        IResultManager GetResultManager(Protocol protocol, IResultRules rules);

        /// <summary>Returns the plate templates.</summary>
        Task<IEnumerable<PlateTemplate>> GetPlateTemplates();

        /// <summary>Makes a report or an export of the session.</summary>
        Task<ExportData> GetExportData(Session session, List<ReportExportType> reports, ReportExportUiData uiData, ExportCommand command, string templateFile);

        /// <summary>Fills a verification workbook with the results of the session.</summary>
        Task<byte[]> ExportVerificationResults(Session session, ReportExportUiData uiData, byte[] workbook);

        /// <summary>Returns whether the workbook is a verification workbook for the session file.</summary>
        Task<bool> VerifyExcelFile(string sessionPath, byte[] workbook);
    }

    /// <summary>
    /// The answer of an asynchronous request.
    /// </summary>
    public class GenericEvent<T> : EventArgs
    {
        /// <summary>Gets or sets whether the request succeeded.</summary>
        public bool Success { get; set; }

        /// <summary>Gets or sets the result.</summary>
        public T Result { get; set; }
    }

    /// <summary>
    /// An exception caught by a facade.
    /// </summary>
    public class ExceptionEvent : EventArgs
    {
        /// <summary>Gets or sets the message.</summary>
        public string ErrorMessage { get; set; }

        /// <summary>Gets or sets the exception.</summary>
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Why a save failed.
    /// </summary>
    public enum SessionSaveError
    {
        /// <summary>No error.</summary>
        None,
        /// <summary>The file was changed by someone else.</summary>
        OriginalSessionChanged,
        /// <summary>No permission to save.</summary>
        NoPermissions,
        /// <summary>The file was not found.</summary>
        FileNotFound,
        /// <summary>The file could not be written.</summary>
        IOException,
        /// <summary>Access to the file was denied.</summary>
        UnauthorizedAccessException,
        /// <summary>The file attributes could not be read.</summary>
        NoFileInfoAccessRights,
    }

    /// <summary>
    /// The result of a save.
    /// </summary>
    public class RetValSessionBoolString
    {
        /// <summary>Gets or sets whether the save succeeded.</summary>
        public bool Success { get; set; }

        /// <summary>Gets or sets why it failed.</summary>
        public SessionSaveError ErrorCode { get; set; }

        /// <summary>Gets or sets the message.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets the saved session.</summary>
        public Session Session { get; set; }
    }

    /// <summary>
    /// The kinds of report and export.
    /// </summary>
    public enum ExportCommand
    {
        /// <summary>Excel workbook.</summary>
        ExportExcelWorkbook,
        /// <summary>PDF report.</summary>
        ExportPdf,
        /// <summary>PDF report of the detailed results of one step.</summary>
        ExportDetailedResult,
        /// <summary>XML data.</summary>
        ExportSessionXml,
        /// <summary>Text transfer data.</summary>
        ExportTransferData,
        /// <summary>Excel workbook filled in from a template.</summary>
        Template,
        /// <summary>Print with the settings of the summary.</summary>
        Print,
        /// <summary>Print at once.</summary>
        PrintDirect,
        /// <summary>Plate layout report.</summary>
        AreaDefinition,
        /// <summary>Instrument report.</summary>
        InstrumentReport,
        /// <summary>The summary manager's save name of <see cref="Template"/>: the filled template written to its dated file.</summary>
        ExportSession = Template,
        /// <summary>A result view's name of <see cref="ExportExcelWorkbook"/>: the selected results to Excel.</summary>
        ExportSelectionToExcel = ExportExcelWorkbook,
        /// <summary>A result view's name of <see cref="PrintDirect"/>: the selected view printed through the print dialog.</summary>
        PrintSelectedView = PrintDirect,
        /// <summary>Ribbon name of <see cref="ExportPdf"/>.</summary>
        CommandExportPdf = ExportPdf,
        /// <summary>Ribbon name of <see cref="ExportExcelWorkbook"/>.</summary>
        CommandExportExcel = ExportExcelWorkbook,
        /// <summary>Ribbon name of <see cref="ExportSessionXml"/>.</summary>
        CommandExportXml = ExportSessionXml,
        /// <summary>Ribbon name of <see cref="ExportTransferData"/>.</summary>
        CommandExport = ExportTransferData,
        /// <summary>Ribbon name of <see cref="Template"/>.</summary>
        CommandExportExcelFigures = Template,
        /// <summary>Ribbon name of a preview: the PDF report, opened after saving.</summary>
        CommandPreview = ExportPdf,
        /// <summary>Ribbon name of <see cref="Print"/>.</summary>
        CommandPrint = Print,
        /// <summary>Automatic export name of <see cref="ExportPdf"/>.</summary>
        PDF = ExportPdf,
        /// <summary>Automatic export name of <see cref="ExportSessionXml"/>.</summary>
        Xml = ExportSessionXml,
        /// <summary>Automatic export name of <see cref="ExportTransferData"/>.</summary>
        Txt = ExportTransferData,
        /// <summary>Automatic export name of <see cref="ExportExcelWorkbook"/>.</summary>
        Excel = ExportExcelWorkbook,
    }

    /// <summary>
    /// How an export file is written.
    /// </summary>
    public enum SaveOptions
    {
        /// <summary>Not chosen.</summary>
        None,
        /// <summary>Overwrite the file.</summary>
        Overwrite,
        /// <summary>Append to the file.</summary>
        AlwaysAppend,
        /// <summary>Write a new numbered file.</summary>
        NumberedSequence,
        /// <summary>Fill in a template.</summary>
        Template,
        /// <summary>Second name of <see cref="Template"/>.</summary>
        SaveWithTemplate = Template,
        /// <summary>Second name of <see cref="Overwrite"/>: a plain workbook.</summary>
        Xlsx = Overwrite,
    }

    /// <summary>
    /// A section of a report.
    /// </summary>
    public enum ExportReportType
    {
        /// <summary>Summary.</summary>
        Summary,
        /// <summary>General information.</summary>
        General,
        /// <summary>Session.</summary>
        Session,
        /// <summary>Instrument.</summary>
        Instrument,
        /// <summary>Protocol.</summary>
        Protocol,
        /// <summary>Run log.</summary>
        Log,
        /// <summary>Plate layout.</summary>
        Layout,
        /// <summary>Audit trail.</summary>
        AuditTrail,
        /// <summary>Signatures.</summary>
        Signature,
        /// <summary>Report.</summary>
        Report,
        /// <summary>Results.</summary>
        Result,
        /// <summary>Results of one step.</summary>
        ResultExport,
        /// <summary>A section of results.</summary>
        Section,
        /// <summary>Calculated data.</summary>
        CalculationData,
        /// <summary>Kinetic data.</summary>
        KineticsData,
        /// <summary>Custom formula.</summary>
        CustomFormula,
        /// <summary>Plate.</summary>
        Plate,
    }

    /// <summary>
    /// One section requested of a report.
    /// </summary>
    public class ReportExportType
    {
        /// <summary>Gets or sets the section.</summary>
        public ExportReportType Type { get; set; }

        /// <summary>Gets or sets the step of the section.</summary>
        public Guid ResultGuid { get; set; }

        /// <summary>Gets or sets whether the data is listed rather than laid out as plates.</summary>
        public bool ExportList { get; set; }

        /// <summary>Gets or sets whether rows are exported.</summary>
        public bool ExportRows { get; set; }

        /// <summary>Gets or sets whether times are exported.</summary>
        public bool ExportTimes { get; set; }

        /// <summary>Gets or sets the view settings of the session.</summary>
        public string XmlData { get; set; }
    }

    /// <summary>
    /// What the user interface adds to a report: names, formats and the summary layout.
    /// </summary>
    public class ReportExportUiData
    {
        /// <summary>Gets or sets the application name.</summary>
        public string ApplicationName { get; set; }

        /// <summary>Gets or sets the application version.</summary>
        public string ApplicationVersion { get; set; }

        /// <summary>Gets or sets the decimals of absorbance data.</summary>
        public int PhotometricDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of alpha data.</summary>
        public int AlphaScreenDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of fluorescence data.</summary>
        public int FluorometricDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of luminescence data.</summary>
        public int LuminescenceDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of time-resolved fluorescence data.</summary>
        public int TrfDataNumberFormat { get; set; }

        /// <summary>Gets or sets the decimals of calculated data.</summary>
        public int CalculatedDataNumberFormat { get; set; }

        /// <summary>Gets or sets the format of calculated data.</summary>
        public string CalculatedDataNumberFormatType { get; set; }

        /// <summary>Gets or sets the laboratory address.</summary>
        public string LaboratoryAddress { get; set; }

        /// <summary>Gets or sets the laboratory email.</summary>
        public string LaboratoryEmail { get; set; }

        /// <summary>Gets or sets the laboratory name.</summary>
        public string LaboratoryName { get; set; }

        /// <summary>Gets or sets the laboratory phone number.</summary>
        public string LaboratoryPhoneNumber { get; set; }

        /// <summary>Gets or sets whether optical response compensation is applied.</summary>
        public bool OpticalResponseCompensation { get; set; }

        /// <summary>Gets or sets the summary layout.</summary>
        public SummaryLayout SummaryLayout { get; set; }
    }

    /// <summary>
    /// A report or export made by <see cref="ISessionFacade.GetExportData"/>.
    /// </summary>
    public class ExportData
    {
        /// <summary>Gets or sets whether it was made.</summary>
        public bool Success { get; set; }

        /// <summary>Gets or sets the message when it was not.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets the document.</summary>
        public byte[] SessionExportData { get; set; }
    }
}
