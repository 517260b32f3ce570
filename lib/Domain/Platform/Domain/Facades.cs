using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain.Security;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// A service handed out by the <see cref="IFacadeFactory"/>.
    /// </summary>
    public interface IFacade
    {
    }

    /// <summary>
    /// Hands out the services of the system.
    /// </summary>
    public interface IFacadeFactory
    {
        /// <summary>Returns the session service of the product.</summary>
        Reader.Domain.ISessionFacade GetSessionFacade(string product);

        /// <summary>Returns the run service of the product.</summary>
        IExecutionFacade GetExecutionFacade(string product);

        /// <summary>Returns the session browser service.</summary>
        ISessionBrowserFacade GetSessionBrowserFacade();

        /// <summary>Returns the settings service of the product (empty for the platform).</summary>
        ISettingsFacade GetSettingsFacade(string product);

        /// <summary>Returns the instrument service.</summary>
        IInstrumentFacade GetInstrumentFacade();

        /// <summary>Returns the sign-in service.</summary>
        ILoginFacade GetLoginFacade();

        /// <summary>Releases a service.</summary>
        void DisposeFacade(IFacade facade);
    }

    /// <summary>
    /// The session browser service.
    /// </summary>
    public interface ISessionBrowserFacade : IFacade
    {
    }

    /// <summary>
    /// The sign-in service.
    /// </summary>
    public interface ILoginFacade : IFacade
    {
        /// <summary>Checks the credentials; returns the user they belong to, or null when they are not accepted.</summary>
        User Authenticate(string userName, string password);
    }

    /// <summary>
    /// The settings service.
    /// </summary>
    public interface ISettingsFacade : IFacade
    {
        /// <summary>Raised (with the facade as sender) when the application settings changed.</summary>
        event EventHandler<GenericEvent<bool>> UpdateApplicationSettingsEvent;

        /// <summary>Returns the application settings.</summary>
        Task<ApplicationSettings> GetApplicationSettings();

        /// <summary>Returns the default plate template of the current user for the instrument type.</summary>
        Task<PlateTemplate> GetCurrentUserDefaultPlateTemplate(InstrumentType instrumentType);
    }

    /// <summary>
    /// What a user may do.
    /// </summary>
    public enum Activity
    {
        /// <summary>Edit a session.</summary>
        SessionEdit,
        /// <summary>Save a session.</summary>
        SessionSave,
        /// <summary>Run a session.</summary>
        SessionExecute,
        /// <summary>Run a protocol step of an executed session again.</summary>
        ExecuteExistingProtocolStep,
        /// <summary>Export.</summary>
        Export,
        /// <summary>Export results.</summary>
        ExportResults,
        /// <summary>Export the audit trail.</summary>
        ExportAuditTrail,
        /// <summary>Print the plate layout.</summary>
        PrintLayout,
        /// <summary>Second name of <see cref="ExportResults"/>.</summary>
        ResultExport = ExportResults,
    }

    /// <summary>
    /// The rights of the signed-in user.
    /// </summary>
    public interface IAuthorization
    {
        /// <summary>Returns the signed-in user.</summary>
        User GetCurrentUser();

        /// <summary>Returns whether the user may do every one of the activities.</summary>
        bool HasRightsForAll(params Activity[] activities);

        /// <summary>Returns whether the user may do one of the activities.</summary>
        bool HasRightsForAny(params Activity[] activities);
    }

    /// <summary>
    /// The level of a log entry.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Debugging detail.</summary>
        Debug,
        /// <summary>A warning.</summary>
        Warning,
    }

    /// <summary>
    /// The application log.
    /// </summary>
    public interface ILog
    {
        /// <summary>Writes an entry.</summary>
        void Write(LogLevel level, string message, Exception exception, string source);
    }

    /// <summary>
    /// A check made before a run.
    /// </summary>
    public enum PreExecutionInformationType
    {
        /// <summary>Information.</summary>
        Info,
        /// <summary>A warning; the run may go on.</summary>
        Warning,
        /// <summary>An error; the run cannot start.</summary>
        Error,
    }

    /// <summary>
    /// A finding of the checks before a run.
    /// </summary>
    public class PreExecutionInformation
    {
        /// <summary>Initializes a new instance of the <see cref="PreExecutionInformation"/> class.</summary>
        public PreExecutionInformation(PreExecutionInformationType type)
        {
            this.Type = type;
        }

        /// <summary>Gets the kind.</summary>
        public PreExecutionInformationType Type { get; private set; }

        /// <summary>Gets or sets the message.</summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// One answer of the instrument during a run: measured data or nothing.
    /// </summary>
    public class ExecutionResponse
    {
        /// <summary>Gets or sets the measured data, or null.</summary>
        public IMeasurementData MeasurementData { get; set; }
    }

    /// <summary>
    /// Runs a session's protocol on an instrument.
    /// </summary>
    public interface IExecutionFacade : IFacade
    {
        /// <summary>Raised when the run completed.</summary>
        event EventHandler<SessionExecutedEventArgs> SessionExecuted;

        /// <summary>Raised when the run was aborted.</summary>
        event EventHandler<SessionAbortedEventArgs> SessionAborted;

        /// <summary>Raised when the instrument quit the run.</summary>
        event EventHandler<SessionAbortedEventArgs> QuitFromInstrument;

        /// <summary>Raised when the run waits for the user.</summary>
        event EventHandler<UserActionEventArgs> UserActionRequired;

        /// <summary>Raised on an instrument error.</summary>
        event EventHandler<ExecutionErrorEventArgs> ExecutionError;

        /// <summary>Raised on an exception.</summary>
        event EventHandler<ExceptionEvent> ExceptionCaught;

        /// <summary>Raised on a communication problem.</summary>
        event EventHandler<CommunicationMessageEventArgs> CommunicationError;

        /// <summary>Raised when all data of the run is saved.</summary>
        event EventHandler<EventArgs> AllDataSaved;

        /// <summary>Raised when a protocol step starts.</summary>
        event EventHandler<StepStartedEventArgs> StepStarted;

        /// <summary>Raised when a loop iteration starts.</summary>
        event EventHandler<StepIterationChangedEventArgs> CurrentLoopIteration;

        /// <summary>Gets the answers of the instrument during the run.</summary>
        IObservable<ExecutionResponse> Responses { get; }

        /// <summary>Gets the run log entries as they come.</summary>
        IObservable<ExecutionLog> RunLogDatas { get; }

        /// <summary>Claims the instrument.</summary>
        Task SetEngine(string serialNumber);

        /// <summary>Releases the instrument; false when the connection was lost.</summary>
        Task<bool> ReleaseEngine();

        /// <summary>Checks the session before a run.</summary>
        Task<IList<PreExecutionInformation>> RunPreExecutionChecks(Session session, IProtocolRules rules);

        /// <summary>Prepares the run of the protocol steps in the given order.</summary>
        Task<bool> ExecuteSessionPrepare(Session session, List<Guid> protocolStepIds);

        /// <summary>Starts the run; false when it did not start.</summary>
        bool ExecuteSession(Session session);

        /// <summary>Aborts the run.</summary>
        Task Abort(AbortType abortType);

        /// <summary>Answers a <see cref="UserActionRequired"/>.</summary>
        void HandlerUserAction(UserActionPackage package);
    }

    /// <summary>
    /// A measurement instrument service: connections, instrument state and procedures.
    /// </summary>
    public interface IInstrumentFacade : IFacade
    {
        /// <summary>Raised with the known instruments after <see cref="GetKnownInstruments"/>.</summary>
        event EventHandler<GenericEvent<IEnumerable<Instrument>>> GetKnownInstrumentsEvent;

        /// <summary>Raised with the connected instruments.</summary>
        event EventHandler<GenericEvent<IEnumerable<InstrumentInfo>>> GetConnectedInstrumentsEvent;

        /// <summary>Raised when the state of an instrument changed.</summary>
        event EventHandler<InstrumentInfoEventArgs> InstrumentInfoUpdate;

        /// <summary>Raised on an instrument error.</summary>
        event EventHandler<CommunicationMessageEventArgs> InstrumentError;

        /// <summary>Raised (with the serial number) when an instrument was removed.</summary>
        event EventHandler<GenericEvent<string>> RemoveInstrumentEvent;

        /// <summary>Raised when the description of an instrument changed.</summary>
        event EventHandler<Instrument> InstrumentUpdated;

        /// <summary>Raised when a procedure started, completed or failed.</summary>
        event EventHandler<InstrumentProcedureEventArgs> InstrumentProcedure;

        /// <summary>Gets the answers of the instruments (serial number, answer).</summary>
        IObservable<Tuple<string, InstrumentResponse>> Responses { get; }

        /// <summary>Connects to an instrument.</summary>
        Task InitializeConnection(string serialNumber);

        /// <summary>Closes the connection to an instrument.</summary>
        Task<bool> CloseConnection(string serialNumber, bool force);

        /// <summary>Connects a simulated instrument.</summary>
        Task<bool> ConnectSimulator(string serialNumber);

        /// <summary>Returns the connected instruments.</summary>
        Task<IEnumerable<InstrumentInfo>> GetConnectedInstruments();

        /// <summary>Asks for the known instruments; answered by <see cref="GetKnownInstrumentsEvent"/>.</summary>
        void GetKnownInstruments();

        /// <summary>Returns the description of an instrument.</summary>
        Task<Instrument> GetInstrument(string serialNumber);

        /// <summary>Registers or unregisters the interest of a view in an instrument.</summary>
        void SetInterestOnInstrument(Guid viewId, string serialNumber, bool interested);

        /// <summary>Returns whether a view is interested in the instrument.</summary>
        bool AnyInterestOnInstrument(string serialNumber);

        /// <summary>Runs a procedure; its end is reported by <see cref="InstrumentProcedure"/>.</summary>
        Task ExecuteInstrumentProcedure(string serialNumber, IInstrumentProcedure procedure);

        /// <summary>Aborts the running procedure.</summary>
        Task Abort(string serialNumber);

        /// <summary>Returns the text of an instrument error code.</summary>
        string GetTranslatedErrorMessage(string serialNumber, int errorCode, bool withCode);
    }
}
