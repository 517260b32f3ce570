using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>Raised when a run completed.</summary>
    public class SessionExecutedEventArgs : EventArgs
    {
    }

    /// <summary>Raised when a run was aborted.</summary>
    public class SessionAbortedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A request of the run for the user (a pause step), answered through <see cref="IExecutionFacade.HandlerUserAction"/>.
    /// </summary>
    public class UserActionPackage
    {
        /// <summary>Gets or sets the step.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets whether the user must answer (otherwise the run waits <see cref="PauseTime"/>).</summary>
        public bool UserAction { get; set; }

        /// <summary>Gets or sets the message to the user.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets how long the run pauses.</summary>
        public TimeSpan? PauseTime { get; set; }

        /// <summary>Gets or sets whether the run goes on (the answer).</summary>
        public bool Continue { get; set; }
    }

    /// <summary>Raised when the run waits for the user.</summary>
    public class UserActionEventArgs : EventArgs
    {
        /// <summary>Gets or sets the request.</summary>
        public UserActionPackage UserActionPackage { get; set; }
    }

    /// <summary>Raised on an instrument error.</summary>
    public class ExecutionErrorEventArgs : EventArgs
    {
        /// <summary>Gets or sets the error code or text.</summary>
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// A communication problem with an instrument.
    /// </summary>
    public enum CommunicationMessageType
    {
        /// <summary>The connection was lost.</summary>
        ConnectionLost,
        /// <summary>The instrument is not connected.</summary>
        InstrumentNotConnected,
        /// <summary>The port answers for another instrument.</summary>
        UnmatchedPort,
        /// <summary>The shaker did not answer in time.</summary>
        ShakerTimeout,
        /// <summary>The incubator did not answer in time.</summary>
        AscentIncubatorTimeout,
    }

    /// <summary>Raised on a communication problem.</summary>
    public class CommunicationMessageEventArgs : EventArgs
    {
        /// <summary>Gets or sets the problem.</summary>
        public CommunicationMessageType Type { get; set; }

        /// <summary>Gets or sets the message.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets the serial number of the instrument.</summary>
        public string SerialNumber { get; set; }
    }

    /// <summary>Raised when a protocol step starts.</summary>
    public class StepStartedEventArgs : EventArgs
    {
        /// <summary>Gets or sets the step.</summary>
        public Guid DomainStepId { get; set; }
    }

    /// <summary>Raised when a loop iteration starts.</summary>
    public class StepIterationChangedEventArgs : EventArgs
    {
        /// <summary>Gets or sets the kinetic iteration (1-based).</summary>
        public int Iteration { get; set; }

        /// <summary>Gets or sets the kinetic loop step.</summary>
        public Guid KineticLoopStepId { get; set; }

        /// <summary>Gets or sets the number of kinetic iterations, if known.</summary>
        public int? KineticLoopCount { get; set; }

        /// <summary>Gets or sets whether the kinetic loop runs for a time rather than a count.</summary>
        public bool IsKineticLoopTimeLimited { get; set; }

        /// <summary>Gets or sets whether the kinetic iteration changed.</summary>
        public bool IsKineticIterationChanged { get; set; }

        /// <summary>Gets or sets the well loop step.</summary>
        public Guid WellLoopStepId { get; set; }

        /// <summary>Gets or sets the zero-based well loop iteration, if known.</summary>
        public int? WellLoopIteration { get; set; }

        /// <summary>Gets or sets the number of well loop iterations, if known.</summary>
        public int? WellLoopCount { get; set; }

        /// <summary>Gets or sets whether the well loop iteration changed.</summary>
        public bool IsWellLoopIterationChanged { get; set; }
    }

    /// <summary>
    /// The state of an instrument connection.
    /// </summary>
    public enum InstrumentState
    {
        /// <summary>Unknown.</summary>
        Unknown,
        /// <summary>Not connected.</summary>
        Disconnected,
        /// <summary>Connected.</summary>
        Connected,
        /// <summary>Connected, not initialized.</summary>
        NotInitialized,
        /// <summary>Initializing.</summary>
        Initializing,
        /// <summary>Ready.</summary>
        Initialized,
        /// <summary>Running.</summary>
        InOperation,
        /// <summary>Running and locked.</summary>
        InOperationLocked,
        /// <summary>Running and locked by another client.</summary>
        InOperationAndLocked,
        /// <summary>The handshake failed.</summary>
        HandshakeFailed,
        /// <summary>The start-up checks failed.</summary>
        StartupChecksFailed,
        /// <summary>In error.</summary>
        Error,
    }

    /// <summary>
    /// Extension methods of <see cref="InstrumentState"/>.
    /// </summary>
    public static class InstrumentStateExtensions
    {
        /// <summary>Returns whether a run can start in the state.</summary>
        public static bool CanExecute(this InstrumentState state)
        {
            return state == InstrumentState.Initialized || state == InstrumentState.Connected;
        }
    }

    /// <summary>
    /// The live state of a connected instrument.
    /// </summary>
    public class InstrumentInfo
    {
        /// <summary>Gets or sets the serial number.</summary>
        public string SerialNumber { get; set; }

        /// <summary>Gets or sets the state.</summary>
        public InstrumentState State { get; set; }

        /// <summary>Gets or sets the incubator temperature (°C).</summary>
        public double IncubatorTemperature { get; set; }

        /// <summary>Gets or sets the cuvette temperature (°C).</summary>
        public double CuvetteTemperature { get; set; }

        /// <summary>Gets or sets the oxygen level (%), if measured.</summary>
        public decimal? OxygenLevel { get; set; }

        /// <summary>Gets or sets the carbon dioxide level (%), if measured.</summary>
        public decimal? CarbonDioxideLevel { get; set; }
    }

    /// <summary>Raised when the state of an instrument changed.</summary>
    public class InstrumentInfoEventArgs : EventArgs
    {
        /// <summary>Gets or sets the state.</summary>
        public InstrumentInfo Instrument { get; set; }
    }

    /// <summary>
    /// The kind of an instrument answer.
    /// </summary>
    public enum CommandType
    {
        /// <summary>Temperatures.</summary>
        Temperatures,
        /// <summary>Gas levels.</summary>
        Oxygen,
        /// <summary>A message.</summary>
        Message,
    }

    /// <summary>
    /// An answer of an instrument.
    /// </summary>
    public class InstrumentResponse
    {
        /// <summary>Gets or sets the kind.</summary>
        public CommandType CommandType { get; set; }

        /// <summary>Gets or sets the incubator temperature (°C).</summary>
        public double IncubatorTemperature { get; set; }

        /// <summary>Gets or sets the cuvette temperature (°C).</summary>
        public double CuvetteTemperature { get; set; }

        /// <summary>Gets or sets the oxygen level (%).</summary>
        public decimal? OxygenLevel { get; set; }

        /// <summary>Gets or sets the carbon dioxide level (%).</summary>
        public decimal? CarbonDioxideLevel { get; set; }

        /// <summary>Gets or sets the message text.</summary>
        public string ResponseString { get; set; }
    }

    /// <summary>
    /// A procedure an instrument runs outside a session.
    /// </summary>
    public enum InstrumentAsyncProcedures
    {
        /// <summary>Move the plate carrier in.</summary>
        Insert,
        /// <summary>Move the plate carrier out.</summary>
        Remove,
        /// <summary>Prime dispensers.</summary>
        PrimeDispenser,
        /// <summary>Empty dispensers.</summary>
        EmptyDispenser,
        /// <summary>Set temperature or gas targets.</summary>
        ExtraDataUpdate,
    }

    /// <summary>
    /// The progress of a procedure.
    /// </summary>
    public enum InstrumentProcedureStatus
    {
        /// <summary>Started.</summary>
        Started,
        /// <summary>Completed.</summary>
        Completed,
        /// <summary>Ended, with or without errors.</summary>
        CompletedOrFailed,
        /// <summary>Failed.</summary>
        Failed,
    }

    /// <summary>Raised when a procedure started, completed or failed.</summary>
    public class InstrumentProcedureEventArgs : EventArgs
    {
        /// <summary>Gets or sets the serial number of the instrument.</summary>
        public string SerialNumber { get; set; }

        /// <summary>Gets or sets the procedure.</summary>
        public InstrumentAsyncProcedures Procedure { get; set; }

        /// <summary>Gets or sets the progress.</summary>
        public InstrumentProcedureStatus Status { get; set; }

        /// <summary>Gets or sets whether it failed.</summary>
        public bool IsError { get; set; }

        /// <summary>Gets or sets whether there are errors or warnings.</summary>
        public bool IsErrorsOrWarnings { get; set; }

        /// <summary>Gets or sets the messages.</summary>
        public IEnumerable<string> Messages { get; set; }
    }

    /// <summary>
    /// A procedure to run on an instrument.
    /// </summary>
    public interface IInstrumentProcedure
    {
        /// <summary>Gets the procedure.</summary>
        InstrumentAsyncProcedures Procedure { get; }
    }

    /// <summary>
    /// A procedure without parameters.
    /// </summary>
    public class InstrumentProcedure : IInstrumentProcedure
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentProcedure"/> class.</summary>
        public InstrumentProcedure(InstrumentAsyncProcedures procedure)
        {
            this.Procedure = procedure;
        }

        /// <inheritdoc />
        public InstrumentAsyncProcedures Procedure { get; private set; }
    }

    /// <summary>
    /// Sets the incubator temperature or the gas targets of an instrument.
    /// </summary>
    public class ExtraDataUpdateProcedure : InstrumentProcedure
    {
        /// <summary>Initializes a new instance of the <see cref="ExtraDataUpdateProcedure"/> class with a temperature in tenths of °C.</summary>
        public ExtraDataUpdateProcedure(short temperature)
            : base(InstrumentAsyncProcedures.ExtraDataUpdate)
        {
            this.Temperature = temperature;
        }

        /// <summary>Initializes a new instance of the <see cref="ExtraDataUpdateProcedure"/> class with gas targets in tenths of %.</summary>
        public ExtraDataUpdateProcedure(int? oxygen, int? carbonDioxide)
            : base(InstrumentAsyncProcedures.ExtraDataUpdate)
        {
            this.Oxygen = oxygen;
            this.CarbonDioxide = carbonDioxide;
        }

        /// <summary>Gets the temperature target, if set.</summary>
        public short? Temperature { get; private set; }

        /// <summary>Gets the oxygen target, if set.</summary>
        public int? Oxygen { get; private set; }

        /// <summary>Gets the carbon dioxide target, if set.</summary>
        public int? CarbonDioxide { get; private set; }
    }

    /// <summary>
    /// The dispensing speed.
    /// </summary>
    public enum DispensingSpeedSelection
    {
        /// <summary>Normal speed.</summary>
        NormalSpeed,
        /// <summary>Reduced speed.</summary>
        ReducedSpeed,
    }

    /// <summary>
    /// Primes dispensers with volumes (µl) by dispenser.
    /// </summary>
    public class PrimeProcedure : InstrumentProcedure
    {
        /// <summary>Initializes a new instance of the <see cref="PrimeProcedure"/> class.</summary>
        public PrimeProcedure(IDictionary<uint, uint> volumes, DispensingSpeedSelection speed)
            : this(InstrumentAsyncProcedures.PrimeDispenser, volumes, speed)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="PrimeProcedure"/> class for another dispenser procedure.</summary>
        protected PrimeProcedure(InstrumentAsyncProcedures procedure, IDictionary<uint, uint> volumes, DispensingSpeedSelection speed)
            : base(procedure)
        {
            this.Volumes = volumes;
            this.Speed = speed;
        }

        /// <summary>Gets the volumes by dispenser.</summary>
        public IDictionary<uint, uint> Volumes { get; private set; }

        /// <summary>Gets the speed.</summary>
        public DispensingSpeedSelection Speed { get; private set; }
    }

    /// <summary>
    /// Empties dispensers with volumes (µl) by dispenser.
    /// </summary>
    public class EmptyProcedure : PrimeProcedure
    {
        /// <summary>Initializes a new instance of the <see cref="EmptyProcedure"/> class.</summary>
        public EmptyProcedure(IDictionary<uint, uint> volumes, DispensingSpeedSelection speed)
            : base(InstrumentAsyncProcedures.EmptyDispenser, volumes, speed)
        {
        }
    }

    /// <summary>
    /// A dispenser offered for priming or emptying.
    /// </summary>
    public class DispenserModel : NotifyBaseClass
    {
        /// <summary>Gets or sets the dispenser number.</summary>
        public uint Dispenser
        {
            get { return this.Get<uint>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the display name.</summary>
        public string Name
        {
            get { return this.Get<string>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets whether the dispenser is selected.</summary>
        public bool IsSelected
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }
    }

    /// <summary>
    /// Waits until an aborted procedure of an instrument has ended.
    /// </summary>
    public class AbortWaiter
    {
        private readonly string serialNumber;
        private readonly IInstrumentFacade facade;
        private readonly TaskCompletionSource<bool> ended = new TaskCompletionSource<bool>();

        /// <summary>Initializes a new instance of the <see cref="AbortWaiter"/> class and starts listening.</summary>
        public AbortWaiter(string serialNumber, IInstrumentFacade facade)
        {
            this.serialNumber = serialNumber;
            this.facade = facade;
            this.facade.InstrumentProcedure += this.OnInstrumentProcedure;
        }

        /// <summary>Returns a task that completes when the procedure has ended (completed or failed).</summary>
        public Task Ready()
        {
            return this.ended.Task;
        }

        private void OnInstrumentProcedure(object sender, InstrumentProcedureEventArgs e)
        {
            if (e.SerialNumber == this.serialNumber && (e.Status == InstrumentProcedureStatus.CompletedOrFailed || e.Status == InstrumentProcedureStatus.Failed))
            {
                this.facade.InstrumentProcedure -= this.OnInstrumentProcedure;
                this.ended.TrySetResult(true);
            }
        }
    }
}
