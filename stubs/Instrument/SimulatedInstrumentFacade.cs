// Stands in for the reader instrument and its execution engine, which these machines lack: the instrument service of a simulated reader.
namespace Brimerel.MIP.InstrumentSimulator
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// The instrument service of simulated readers: one per instrument of the settings file
    /// <see cref="SettingsFileName"/> shipped beside this assembly. A simulated reader connects at once, runs the plate,
    /// dispenser and temperature/gas procedures with a short delay per stage, and reports its temperatures and gas levels
    /// moving towards their targets.
    /// </summary>
    public class SimulatedInstrumentFacade : IInstrumentFacade
    {
        #region Constants

        /// <summary>The settings file holding the simulated instruments, in the output folder.</summary>
        public const string SettingsFileName = "SimulatedInstruments.xml";

        /// <summary>Room temperature (°C) that an incubator without a target drifts to.</summary>
        private const double AmbientTemperature = 25.0;

        /// <summary>Oxygen level of room air (%).</summary>
        private const decimal AmbientOxygen = 20.9m;

        /// <summary>Carbon dioxide level of room air (%).</summary>
        private const decimal AmbientCarbonDioxide = 0.0m;

        /// <summary>Number of readings in which a temperature or gas level reaches a new target.</summary>
        private const int ReadingsToTarget = 5;

        /// <summary>Time (ms) the reader takes to stop an aborted procedure.</summary>
        private const int StopMilliseconds = 100;

        #endregion

        #region Fields

        private readonly object locker = new object();
        private readonly List<SimulatedReader> readers;
        private readonly Subject<Tuple<string, InstrumentResponse>> responses = new Subject<Tuple<string, InstrumentResponse>>();

        #endregion

        /// <summary>Initializes a new instance of the <see cref="SimulatedInstrumentFacade"/> class from the settings file.</summary>
        public SimulatedInstrumentFacade()
        {
            this.readers = ReadSettings().Select(i => new SimulatedReader(i)).ToList();
            this.DelayMilliseconds = 200;
        }

        #region Events

        /// <inheritdoc />
        public event EventHandler<GenericEvent<IEnumerable<Instrument>>> GetKnownInstrumentsEvent;

        /// <inheritdoc />
        public event EventHandler<GenericEvent<IEnumerable<InstrumentInfo>>> GetConnectedInstrumentsEvent;

        /// <inheritdoc />
        public event EventHandler<InstrumentInfoEventArgs> InstrumentInfoUpdate;

        /// <inheritdoc />
        public event EventHandler<CommunicationMessageEventArgs> InstrumentError;

        /// <inheritdoc />
        public event EventHandler<GenericEvent<string>> RemoveInstrumentEvent;

        /// <inheritdoc />
        public event EventHandler<Instrument> InstrumentUpdated;

        /// <inheritdoc />
        public event EventHandler<InstrumentProcedureEventArgs> InstrumentProcedure;

        #endregion

        #region Properties

        /// <summary>Gets or sets the pause (ms) between the stages of a procedure and between readings; tests set 0.</summary>
        public int DelayMilliseconds { get; set; }

        /// <inheritdoc />
        public IObservable<Tuple<string, InstrumentResponse>> Responses
        {
            get { return this.responses; }
        }

        #endregion

        #region IInstrumentFacade

        /// <inheritdoc />
        public Task InitializeConnection(string serialNumber)
        {
            var reader = this.Find(serialNumber);
            if (reader == null)
            {
                this.RaiseError(serialNumber, CommunicationMessageType.InstrumentNotConnected);
                return Task.CompletedTask;
            }

            // A simulated reader is always within reach: initializing connects it.
            if (!reader.IsConnected)
            {
                this.Connect(reader);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task<bool> CloseConnection(string serialNumber, bool force)
        {
            var reader = this.Find(serialNumber);
            if (reader == null)
            {
                return Task.FromResult(false);
            }

            lock (this.locker)
            {
                if (reader.IsRunning && !force)
                {
                    return Task.FromResult(false);
                }

                if (reader.Procedure != null)
                {
                    reader.Procedure.Cancel();
                }

                reader.State = InstrumentState.Disconnected;
            }

            this.RaiseInfo(reader);
            return Task.FromResult(true);
        }

        /// <inheritdoc />
        public Task<bool> ConnectSimulator(string serialNumber)
        {
            var reader = this.Find(serialNumber);
            if (reader == null || !reader.Instrument.IsSimulator)
            {
                return Task.FromResult(false);
            }

            if (!reader.IsConnected)
            {
                this.Connect(reader);
            }

            return Task.FromResult(true);
        }

        /// <inheritdoc />
        public Task<IEnumerable<InstrumentInfo>> GetConnectedInstruments()
        {
            List<InstrumentInfo> connected;
            lock (this.locker)
            {
                connected = this.readers.Where(r => r.IsConnected).Select(r => r.GetInfo()).ToList();
            }

            var handler = this.GetConnectedInstrumentsEvent;
            if (handler != null)
            {
                handler(this, new GenericEvent<IEnumerable<InstrumentInfo>> { Success = true, Result = connected });
            }

            return Task.FromResult<IEnumerable<InstrumentInfo>>(connected);
        }

        /// <inheritdoc />
        public void GetKnownInstruments()
        {
            List<Instrument> known;
            lock (this.locker)
            {
                known = this.readers.Select(r => Copy(r.Instrument)).ToList();
            }

            var handler = this.GetKnownInstrumentsEvent;
            if (handler != null)
            {
                handler(this, new GenericEvent<IEnumerable<Instrument>> { Success = true, Result = known });
            }
        }

        /// <inheritdoc />
        public Task<Instrument> GetInstrument(string serialNumber)
        {
            var reader = this.Find(serialNumber);
            lock (this.locker)
            {
                return Task.FromResult(reader == null ? null : Copy(reader.Instrument));
            }
        }

        /// <inheritdoc />
        public void SetInterestOnInstrument(Guid viewId, string serialNumber, bool interested)
        {
            var reader = this.Find(serialNumber);
            if (reader == null)
            {
                return;
            }

            lock (this.locker)
            {
                if (interested)
                {
                    reader.InterestedViews.Add(viewId);
                }
                else
                {
                    reader.InterestedViews.Remove(viewId);
                }
            }
        }

        /// <inheritdoc />
        public bool AnyInterestOnInstrument(string serialNumber)
        {
            var reader = this.Find(serialNumber);
            lock (this.locker)
            {
                return reader != null && reader.InterestedViews.Count > 0;
            }
        }

        /// <inheritdoc />
        public Task ExecuteInstrumentProcedure(string serialNumber, IInstrumentProcedure procedure)
        {
            var reader = this.Find(serialNumber);
            int error = 0;
            CancellationTokenSource cancel = null;
            lock (this.locker)
            {
                if (reader == null || !reader.IsConnected)
                {
                    error = SimulatorErrors.NotConnected;
                }
                else if ((reader.Procedure != null && !(procedure is ExtraDataUpdateProcedure && reader.ProcedureKind == InstrumentAsyncProcedures.ExtraDataUpdate))
                    || (reader.IsRunning && procedure is ExtraDataUpdateProcedure))
                {
                    error = SimulatorErrors.Busy;
                }
                else
                {
                    error = CheckModules(reader.Instrument, procedure);
                    if (error == 0)
                    {
                        // New targets replace those still settling.
                        if (reader.Procedure != null)
                        {
                            reader.Procedure.Cancel();
                        }

                        cancel = new CancellationTokenSource();
                        reader.Procedure = cancel;
                        reader.ProcedureKind = procedure.Procedure;
                    }
                }
            }

            if (error != 0)
            {
                this.RaiseProcedure(serialNumber, procedure.Procedure, InstrumentProcedureStatus.Failed, this.GetTranslatedErrorMessage(serialNumber, error, true));
                return Task.CompletedTask;
            }

            this.RaiseProcedure(serialNumber, procedure.Procedure, InstrumentProcedureStatus.Started, null);
            return Task.Run(() => this.RunProcedure(reader, procedure, cancel));
        }

        /// <inheritdoc />
        public Task Abort(string serialNumber)
        {
            var reader = this.Find(serialNumber);
            lock (this.locker)
            {
                if (reader != null && reader.Procedure != null)
                {
                    reader.Procedure.Cancel();
                }
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public string GetTranslatedErrorMessage(string serialNumber, int errorCode, bool withCode)
        {
            string text;
            switch (errorCode)
            {
                case SimulatorErrors.NotConnected:
                    text = string.Format("The instrument {0} is not connected.", serialNumber);
                    break;
                case SimulatorErrors.Busy:
                    text = string.Format("The instrument {0} is busy with another procedure.", serialNumber);
                    break;
                case SimulatorErrors.DispenserMissing:
                    text = string.Format("The instrument {0} has no such dispenser.", serialNumber);
                    break;
                case SimulatorErrors.ModuleMissing:
                    text = string.Format("The instrument {0} has no module for this procedure.", serialNumber);
                    break;
                case SimulatorErrors.Aborted:
                    text = "The procedure was aborted.";
                    break;
                default:
                    text = "Unknown instrument error.";
                    break;
            }

            return withCode ? string.Format("Error {0}: {1}", errorCode, text) : text;
        }

        #endregion

        #region Internal (the execution facade's access to the readers)

        /// <summary>Returns whether the reader is connected.</summary>
        internal bool IsConnected(string serialNumber)
        {
            var reader = this.Find(serialNumber);
            lock (this.locker)
            {
                return reader != null && reader.IsConnected;
            }
        }

        /// <summary>Returns whether the reader is connected and runs neither a session nor a plate or dispenser procedure
        /// (a temperature or gas target may still be settling).</summary>
        internal bool IsFree(string serialNumber)
        {
            var reader = this.Find(serialNumber);
            lock (this.locker)
            {
                return reader != null && reader.IsConnected && !reader.IsRunning && (reader.Procedure == null || reader.ProcedureKind == InstrumentAsyncProcedures.ExtraDataUpdate);
            }
        }

        /// <summary>Returns a copy of the reader's description, or null.</summary>
        internal Instrument GetDescription(string serialNumber)
        {
            return this.GetInstrument(serialNumber).Result;
        }

        /// <summary>Returns the live state of the reader, or null.</summary>
        internal InstrumentInfo GetInfo(string serialNumber)
        {
            var reader = this.Find(serialNumber);
            lock (this.locker)
            {
                return reader == null ? null : reader.GetInfo();
            }
        }

        /// <summary>Marks the reader as running a session (or done with it) and reports the new state.</summary>
        internal void SetRunning(string serialNumber, bool running)
        {
            var reader = this.Find(serialNumber);
            if (reader == null)
            {
                return;
            }

            lock (this.locker)
            {
                reader.IsRunning = running;
                if (reader.IsConnected)
                {
                    reader.State = running ? InstrumentState.InOperation : InstrumentState.Initialized;
                }
            }

            this.RaiseInfo(reader);
        }

        #endregion

        #region Private

        /// <summary>Reads the simulated instruments from the settings file beside this assembly (or in the application folder).</summary>
        private static List<Instrument> ReadSettings()
        {
            var folders = new[] { Path.GetDirectoryName(typeof(SimulatedInstrumentFacade).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory };
            var path = folders.Where(f => !string.IsNullOrEmpty(f)).Select(f => Path.Combine(f, SettingsFileName)).FirstOrDefault(File.Exists);
            if (path == null)
            {
                throw new FileNotFoundException("The settings file of the simulated instruments is missing.", SettingsFileName);
            }

            using (var stream = File.OpenRead(path))
            {
                var instruments = (List<Instrument>)new XmlSerializer(typeof(List<Instrument>), new XmlRootAttribute("SimulatedInstruments")).Deserialize(stream);
                foreach (var instrument in instruments)
                {
                    instrument.IsSimulator = true;
                    instrument.IsSnapshot = false;
                }

                return instruments;
            }
        }

        /// <summary>Returns a copy of an instrument description, so that callers cannot change the reader's own.</summary>
        private static Instrument Copy(Instrument instrument)
        {
            var copy = new Instrument { Id = instrument.Id };
            copy.ReplaceWith(instrument);
            copy.ExtraSettings = new InstrumentExtraSettings
            {
                GasControlOxygenLevel = instrument.ExtraSettings.GasControlOxygenLevel,
                GasControlCarbonDioxideLevel = instrument.ExtraSettings.GasControlCarbonDioxideLevel,
            };
            return copy;
        }

        /// <summary>Returns the error code of a procedure that the reader's modules can't run, or 0.</summary>
        private static int CheckModules(Instrument instrument, IInstrumentProcedure procedure)
        {
            var prime = procedure as PrimeProcedure;
            if (prime != null)
            {
                if (!instrument.HasDispenser())
                {
                    return SimulatorErrors.ModuleMissing;
                }

                return prime.Volumes.Keys.All(d => instrument.Dispensers.Any(p => p.Dispenser == d)) ? 0 : SimulatorErrors.DispenserMissing;
            }

            var extra = procedure as ExtraDataUpdateProcedure;
            if (extra != null)
            {
                var installed = extra.Temperature.HasValue ? instrument.IsIncubatorInstalled() : instrument.IsGasControlInstalled();
                return installed ? 0 : SimulatorErrors.ModuleMissing;
            }

            return 0;
        }

        private SimulatedReader Find(string serialNumber)
        {
            return this.readers.FirstOrDefault(r => string.Equals(r.Instrument.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Connects and initializes a reader, reports it and its first readings.</summary>
        private void Connect(SimulatedReader reader)
        {
            lock (this.locker)
            {
                reader.State = reader.IsRunning ? InstrumentState.InOperation : InstrumentState.Initialized;
            }

            this.RaiseInfo(reader);
            this.RaiseUpdated(reader);
            this.RaiseReadings(reader);
        }

        /// <summary>Runs a procedure to its end, reporting Completed and CompletedOrFailed, or CompletedOrFailed alone when aborted.</summary>
        private async Task RunProcedure(SimulatedReader reader, IInstrumentProcedure procedure, CancellationTokenSource source)
        {
            var cancel = source.Token;
            var serial = reader.Instrument.SerialNumber;
            try
            {
                var extra = procedure as ExtraDataUpdateProcedure;
                var prime = procedure as PrimeProcedure;
                if (extra != null)
                {
                    this.SetTargets(reader, extra);
                    for (var i = 0; i < ReadingsToTarget; i++)
                    {
                        await Task.Delay(this.DelayMilliseconds, cancel);
                        this.MoveTowardsTargets(reader, ReadingsToTarget - i);
                        this.RaiseReadings(reader);
                    }
                }
                else if (prime != null)
                {
                    foreach (var dispenser in prime.Volumes.Keys.OrderBy(d => d))
                    {
                        await Task.Delay(this.DelayMilliseconds, cancel);
                    }
                }
                else
                {
                    // Plate in or out: one movement of the carrier.
                    await Task.Delay(this.DelayMilliseconds, cancel);
                }
            }
            catch (OperationCanceledException)
            {
                // The reader stops its movement, then reports the end of the aborted procedure.
                await Task.Delay(StopMilliseconds);
                this.EndProcedure(reader, source);
                this.RaiseProcedure(serial, procedure.Procedure, InstrumentProcedureStatus.CompletedOrFailed, this.GetTranslatedErrorMessage(serial, SimulatorErrors.Aborted, false));
                return;
            }

            this.EndProcedure(reader, source);
            this.RaiseProcedure(serial, procedure.Procedure, InstrumentProcedureStatus.Completed, null);
            this.RaiseProcedure(serial, procedure.Procedure, InstrumentProcedureStatus.CompletedOrFailed, null);
        }

        /// <summary>Frees the reader of a procedure, unless another one has already taken its place.</summary>
        private void EndProcedure(SimulatedReader reader, CancellationTokenSource source)
        {
            lock (this.locker)
            {
                if (reader.Procedure == source)
                {
                    reader.Procedure = null;
                }
            }
        }

        /// <summary>Stores the targets of a temperature or gas procedure in the description and reports the changed description.</summary>
        private void SetTargets(SimulatedReader reader, ExtraDataUpdateProcedure procedure)
        {
            lock (this.locker)
            {
                var settings = reader.Instrument.ExtraSettings;
                if (procedure.Temperature.HasValue)
                {
                    // 0 switches the incubator off.
                    reader.Instrument.IncubatorSetTemperature = procedure.Temperature.Value == 0 ? int.MinValue : procedure.Temperature.Value;
                }
                else
                {
                    settings.GasControlOxygenLevel = procedure.Oxygen ?? int.MinValue;
                    settings.GasControlCarbonDioxideLevel = procedure.CarbonDioxide ?? int.MinValue;
                }
            }

            this.RaiseUpdated(reader);
        }

        /// <summary>Moves the temperature and gas levels one reading closer to their targets (room values when none is set).</summary>
        private void MoveTowardsTargets(SimulatedReader reader, int readingsLeft)
        {
            lock (this.locker)
            {
                var instrument = reader.Instrument;
                var temperature = instrument.IncubatorSetTemperature == int.MinValue ? AmbientTemperature : instrument.IncubatorSetTemperature / 10.0;
                reader.Temperature += (temperature - reader.Temperature) / readingsLeft;

                if (instrument.IsGasControlInstalled())
                {
                    var settings = instrument.ExtraSettings;
                    var oxygen = settings.GasControlOxygenLevel == int.MinValue ? AmbientOxygen : settings.GasControlOxygenLevel / 10m;
                    var carbonDioxide = settings.GasControlCarbonDioxideLevel == int.MinValue ? AmbientCarbonDioxide : settings.GasControlCarbonDioxideLevel / 10m;
                    reader.Oxygen += (oxygen - reader.Oxygen) / readingsLeft;
                    reader.CarbonDioxide += (carbonDioxide - reader.CarbonDioxide) / readingsLeft;
                }
            }
        }

        /// <summary>Reports the temperatures and, with gas control, the gas levels of a reader.</summary>
        private void RaiseReadings(SimulatedReader reader)
        {
            InstrumentInfo info;
            lock (this.locker)
            {
                info = reader.GetInfo();
            }

            var serial = reader.Instrument.SerialNumber;
            this.responses.OnNext(Tuple.Create(serial, new InstrumentResponse { CommandType = CommandType.Temperatures, IncubatorTemperature = info.IncubatorTemperature, CuvetteTemperature = info.CuvetteTemperature }));
            if (info.OxygenLevel.HasValue)
            {
                this.responses.OnNext(Tuple.Create(serial, new InstrumentResponse { CommandType = CommandType.Oxygen, OxygenLevel = info.OxygenLevel, CarbonDioxideLevel = info.CarbonDioxideLevel }));
            }
        }

        private void RaiseInfo(SimulatedReader reader)
        {
            InstrumentInfo info;
            lock (this.locker)
            {
                info = reader.GetInfo();
            }

            var handler = this.InstrumentInfoUpdate;
            if (handler != null)
            {
                handler(this, new InstrumentInfoEventArgs { Instrument = info });
            }
        }

        private void RaiseUpdated(SimulatedReader reader)
        {
            Instrument copy;
            lock (this.locker)
            {
                copy = Copy(reader.Instrument);
            }

            var handler = this.InstrumentUpdated;
            if (handler != null)
            {
                handler(this, copy);
            }
        }

        private void RaiseError(string serialNumber, CommunicationMessageType type)
        {
            var handler = this.InstrumentError;
            if (handler != null)
            {
                handler(this, new CommunicationMessageEventArgs { SerialNumber = serialNumber, Type = type, Message = this.GetTranslatedErrorMessage(serialNumber, SimulatorErrors.NotConnected, false) });
            }
        }

        private void RaiseProcedure(string serialNumber, InstrumentAsyncProcedures procedure, InstrumentProcedureStatus status, string message)
        {
            var handler = this.InstrumentProcedure;
            if (handler != null)
            {
                var failed = status == InstrumentProcedureStatus.Failed;
                handler(this, new InstrumentProcedureEventArgs
                {
                    SerialNumber = serialNumber,
                    Procedure = procedure,
                    Status = status,
                    IsError = failed,
                    IsErrorsOrWarnings = failed,
                    Messages = message == null ? new List<string>() : new List<string> { message },
                });
            }
        }

        #endregion

        /// <summary>
        /// The state of one simulated reader.
        /// </summary>
        private class SimulatedReader
        {
            public SimulatedReader(Instrument instrument)
            {
                this.Instrument = instrument;
                this.State = InstrumentState.Disconnected;
                this.InterestedViews = new HashSet<Guid>();
                this.Temperature = AmbientTemperature;
                this.Oxygen = AmbientOxygen;
                this.CarbonDioxide = AmbientCarbonDioxide;
            }

            public Instrument Instrument { get; private set; }

            public InstrumentState State { get; set; }

            public bool IsConnected
            {
                get { return this.State != InstrumentState.Disconnected; }
            }

            public bool IsRunning { get; set; }

            public HashSet<Guid> InterestedViews { get; private set; }

            public CancellationTokenSource Procedure { get; set; }

            public InstrumentAsyncProcedures ProcedureKind { get; set; }

            public double Temperature { get; set; }

            public decimal Oxygen { get; set; }

            public decimal CarbonDioxide { get; set; }

            public InstrumentInfo GetInfo()
            {
                var gas = this.Instrument.IsGasControlInstalled();
                return new InstrumentInfo
                {
                    SerialNumber = this.Instrument.SerialNumber,
                    State = this.State,
                    IncubatorTemperature = Math.Round(this.Temperature, 1),
                    CuvetteTemperature = Math.Round(this.Temperature, 1),
                    OxygenLevel = gas ? Math.Round(this.Oxygen, 1) : (decimal?)null,
                    CarbonDioxideLevel = gas ? Math.Round(this.CarbonDioxide, 1) : (decimal?)null,
                };
            }
        }
    }

    /// <summary>
    /// The error codes that the simulated reader raises (see <see cref="SimulatedInstrumentFacade.GetTranslatedErrorMessage"/>).
    /// </summary>
    internal static class SimulatorErrors
    {
        /// <summary>The instrument is not connected.</summary>
        public const int NotConnected = 101;

        /// <summary>The instrument runs another procedure.</summary>
        public const int Busy = 102;

        /// <summary>A dispenser asked for is not installed.</summary>
        public const int DispenserMissing = 103;

        /// <summary>The module a procedure needs is not installed.</summary>
        public const int ModuleMissing = 104;

        /// <summary>The procedure or run was aborted.</summary>
        public const int Aborted = 105;
    }
}
