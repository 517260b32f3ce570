namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Microsoft.Practices.Prism.Events;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
    using Brimerel.MIP.UI.SessionModule.Converters;
    using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
    using DevExpress.Xpf.Core;

    /// <summary>
    /// Represents the InstrumentViewModel class.
    /// </summary>
    public class InstrumentViewModel : ViewModelBase
    {
        /// <summary>
        /// The instrument facade instance
        /// </summary>
        private readonly IInstrumentFacade _facade;

        /// <summary>The settings facade instance</summary>
        private readonly Brimerel.MIP.Platform.Domain.ISettingsFacade _settingsFacade;
        /// <summary>
        /// The event aggregator instance
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The observable subscription
        /// </summary>
        private IDisposable _responseObservable;

        /// <summary>
        /// The plate template instance which is used in the session worklist
        /// </summary>
        private PlateTemplate _plateTemplate;

        /// <summary>
        /// The protocol rules applied for the protocol choosen to be executed
        /// </summary>
        private IProtocolRules _rules;

        /// <summary>
        /// Received current temperature from the instrument
        /// </summary>
        private double _currentIncubatorTemperature;

        /// <summary>
        /// Received current temperature from the cuvette
        /// </summary>
        private double _currentCuvetteTemperature;

        /// <summary>
        /// Received current oxygen level from the instrument
        /// </summary>
        private double _currentO2 = double.NaN;

        /// <summary>
        /// Received target oxygen level from the instrument
        /// </summary>
        private double _targetO2 = double.NaN;

        /// <summary>
        /// Received current carbon dioxide level from the instrument
        /// </summary>
        private double _currentCO2 = double.NaN;

        /// <summary>
        /// Received target carbon dioxide level from the instrument
        /// </summary>
        private double _targetCO2 = double.NaN;

        /// <summary>
        /// Received target temperature from the instrument
        /// </summary>
        private double _targetIncubatorTemperature;

        /// <summary>
        /// Enum to localized string converter object
        /// </summary>
        private EnumToLocalizedStringConverter _enumToLocalizedStringConverter;

        /// <summary>
        /// Instrument status not available value
        /// </summary>
        private static readonly string StatusNotAvailableValue = "---";
        /// <summary>
        /// The threshold for target value to be different from the current value by (in temperature K, oxygen level %, carbon dioxide level %)
        /// </summary>
        private static readonly double TargetThreshold = 1;

        /// <summary>
        /// The instruments present in the session, loaded from the DB
        /// </summary>
        private ObservableCollection<Instrument> _instruments = new ObservableCollection<Instrument>();

        /// <summary>
        /// This object guarantees that the control buttons change state on doing changes on the controls (select instrument, connect disconnect), no actions can happen while this change happens, for example user clicked Simulate connect,
        /// and set it to off in the same time
        /// </summary>
        private object _controlLocker = new object();

        /// <summary>Initializes a new instance of the <see cref="InstrumentViewModel" /> class.</summary>
        /// <param name="instrumentType">The instrument type.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="facade">The instrument facade.</param>
        /// <param name="settingsFacade">The settings facade.</param>
        /// <param name="executor">The session executor.</param>
        /// <param name="plateTemplate">The plate template associated with the session worklist.</param>
        /// <param name="protocolRules">The protocol rules associated with selected protocol for session worklist.</param>
        /// <param name="viewId">The id of the the view model</param>
        public InstrumentViewModel(InstrumentType instrumentType, IEventAggregator eventAggregator, IInstrumentFacade facade, Brimerel.MIP.Platform.Domain.ISettingsFacade settingsFacade, ISessionExecutor executor, PlateTemplate plateTemplate, IProtocolRules protocolRules, Guid viewId)
            : base(viewId)
        {
            if (executor == null)
            {
                throw new ArgumentNullException("executor");
            }

            // The view starts busy. OnInstrumentChanged clears the flag once an instrument has
            // been selected.
            IsBusy = true;
            this.InstrumentProductId = instrumentType.ProductId;
            this.Name = instrumentType.Name;
            this.Identifier = instrumentType.Identifier;
            this.InstrumentType = instrumentType;
            this._facade = facade;
            this._settingsFacade = settingsFacade;
            this._eventAggregator = eventAggregator;
            this._plateTemplate = plateTemplate;
            this._rules = protocolRules;
            this._enumToLocalizedStringConverter = new EnumToLocalizedStringConverter();

            // Setups the commands
            this.ExecuteCmd = new RelayCommand(_ =>
                                               {
                                                   if (this.CheckAndConfirmSimulatorRun())
                                                   {
                                                       executor.ExecuteSession();
                                                   }
                                               }, _ => executor.CanExecuteSession());
            this.RerunCmd = new RelayCommand(_ =>
                                             {
                                                 if (this.CheckAndConfirmSimulatorRun())
                                                 {
                                                     executor.RerunSession();
                                                 }
                                             }, _ => executor.CanRerunSession());
            this.AbortCmd = new RelayCommand(_ => executor.AbortSession(), _ => executor.CanAbortSession());
            // Plate and dispenser commands are gated by the executor here. The snapshot
            // constructor creates them without a CanExecute check.
            this.PlateInCmd = new RelayCommand(_ => this.RunPlateInOut(false), _ => executor.CanUsePlateCommands());
            this.PlateOutCmd = new RelayCommand(_ => this.RunPlateInOut(true), _ => executor.CanUsePlateCommands());
            this.PrimeEmptyCommand = new RelayCommand(x => this.PrimeEmpty((bool)x), _ => executor.CanUseDispenserCommands());

            // Popups must exist before the listeners and the first instrument load, because
            // handlers and the extra controls setter use them.
            this.CreatePopups();
            this.SetFacadeListeners();
            // The known instruments arrive through FacadeGetKnownInstrumentsEvent, which is why
            // the listeners are attached first.
            this._facade.GetKnownInstruments();

            this.IsEnabled = true;
            this.IsPrimeAndEmptyVisible = true;
            this.SetActiveMainButton(ActiveMainButton.Run);
            this.FoundInstruments = new List<InstrumentInfo>();
        }

        /// <summary>Initializes a new instance of the <see cref="InstrumentViewModel" /> class.</summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="facade">The instrument facade.</param>
        /// <param name="settingsFacade">The settings facade.</param>
        /// <param name="executor">The session executor.</param>
        /// <param name="protocolRules">The protocol rules associated with selected protocol for session worklist.</param>
        /// <param name="viewId">The id of the the view model</param>
        public InstrumentViewModel(Instrument instrument, IEventAggregator eventAggregator, IInstrumentFacade facade, Brimerel.MIP.Platform.Domain.ISettingsFacade settingsFacade, ISessionExecutor executor, IProtocolRules protocolRules, Guid viewId)
            : base(viewId)
        {
            if (executor == null)
            {
                throw new ArgumentNullException("executor");
            }

            this._eventAggregator = eventAggregator;
            this.InstrumentProductId = instrument.InstrumentType.ProductId;
            this._facade = facade;
            this._settingsFacade = settingsFacade;
            // This constructor subscribes only to info and updated events. The known and connected
            // list events are not used, so the snapshot list is not refreshed.
            facade.InstrumentInfoUpdate += this.FacadeInstrumentInfoUpdate;
            facade.InstrumentUpdated += this.FacadeInstrumentUpdated;
            this._enumToLocalizedStringConverter = new EnumToLocalizedStringConverter();
            this._plateTemplate = null;
            this._rules = protocolRules;

            // Setups the commands
            this.ExecuteCmd = new RelayCommand(_ =>
                                               {
                                                   if (this.CheckAndConfirmSimulatorRun())
                                                   {
                                                       executor.ExecuteSession();
                                                   }
                                               }, _ => executor.CanExecuteSession());
            this.RerunCmd = new RelayCommand(_ =>
                                             {
                                                 if (this.CheckAndConfirmSimulatorRun())
                                                 {
                                                     executor.RerunSession();
                                                 }
                                             }, _ => executor.CanRerunSession());
            this.AbortCmd = new RelayCommand(_ => executor.AbortSession(), _ => executor.CanAbortSession());
            this.PlateInCmd = new RelayCommand(_ => this.RunPlateInOut(false));
            this.PlateOutCmd = new RelayCommand(_ => this.RunPlateInOut(true));
            this.PrimeEmptyCommand = new RelayCommand(x => this.PrimeEmpty((bool)x));

            this.CreatePopups();
            this.FoundInstruments = new List<InstrumentInfo>();
            this.IsPrimeAndEmptyVisible = true;
            this.SetActiveMainButton(ActiveMainButton.Rerun);

            this.Name = instrument.InstrumentType.Name;
            this.Identifier = instrument.InstrumentType.Identifier;
            this.InstrumentType = instrument.InstrumentType;

            // This is async and may complete after the constructor returns. It prefers the live
            // instrument with the same serial and falls back to the snapshot.
            this.ReplaceSnapshotWithNonSnapshotInstrument(instrument);
            // These fire without being awaited. The targets fill in and are announced when the
            // facade answers.
            this.UpdateTargetO2AndCO2(instrument.SerialNumber);
            this.UpdateTargetIncubatorTemperature(instrument.SerialNumber);
        }

        /// <summary>
        /// The instrument changed event handler
        /// </summary>
        public event EventHandler<InstrumentInfoEventArgs> InstrumentChanged;

        /// <summary>
        /// Instrument product id
        /// </summary>
        public short InstrumentProductId { get; private set; }

        /// <summary>
        /// Gets the big type instrument image.
        /// </summary>
        /// <value>The big instrument image.</value>
        public string BigImageSource
        {
            get { return this.GetInstrumentImage(64); }
        }

        /// <summary>
        /// Gets the type instrument image.
        /// </summary>
        /// <value>The instrument image.</value>
        public string ImageSource
        {
            get { return this.GetInstrumentImage(32); }
        }

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this.Get<string>(); }

            set { this.Set(value); }
        }

        /// <summary>Gets or sets the identifier.</summary>
        /// <value>The identifier.</value>
        public string Identifier
        {
            get { return this.Get<string>(); }

            set { this.Set(value); }
        }

        /// <summary>Gets or sets the instrument type.</summary>
        /// <value>The instrument.</value>
        public InstrumentType InstrumentType
        {
            get { return this.Get<InstrumentType>(); }

            set { this.Set(value); }
        }

        /// <summary>
        /// Gets or sets the prime empty view model.
        /// </summary>
        /// <value>The prime empty view model.</value>
        public PrimeEmptyViewModel PrimeEmptyViewModel
        {
            get { return this.Get<PrimeEmptyViewModel>(); }

            set { this.Set(value); }
        }

        /// <summary>Gets the instruments.</summary>
        /// <value>The instruments.</value>
        public ObservableCollection<Instrument> Instruments
        {
            get { return this._instruments; }

            set { this._instruments = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cuvette is active.
        /// </summary>
        /// <value><c>true</c> if cuvette; otherwise, <c>false</c>.</value>
        public bool CuvetteActive
        {
            get { return this.Get<bool>(); }

            set
            {
                this.Set(value);

                // always update the instrument temperature
                this.NotifyTemperaturesChanged();
            }
        }

        /// <summary>
        /// Gets or sets the found instruments.
        /// </summary>
        /// <value>The found instruments.</value>
        public IEnumerable<InstrumentInfo> FoundInstruments { get; set; }

        /// <summary>Gets or sets the instrument.</summary>
        /// <value>The instrument.</value>
        public Instrument Instrument
        {
            get
            {
                return this.Get<Instrument>();
            }

            set
            {
                if (value == null)
                {
                    return;
                }

                // Reselecting the same serial with the same snapshot flag is a no-op, so no
                // validation prompts appear and the connection is not touched. A snapshot and a
                // live copy of the same serial are treated as different selections.
                if (this.Instrument != null && value.SerialNumber == this.Instrument.SerialNumber && value.IsSnapshot == this.Instrument.IsSnapshot)
                {
                    return;
                }

                // Validation may ask the user questions. A refusal leaves the previous selection
                // untouched, including its interest and connection.
                if (!this.ValidateInstrument(value))
                {
                    return;
                }

                // This must run before Set, while the old instrument is still the passed value, so
                // interest and connection are released for the one being replaced.
                this.CheckNeedForConnectionClosing(value, this.Instrument);

                this.Set(value);
                if (this._facade != null)
                {
                    // Registers this view's interest so that other views do not close the
                    // connection while this one uses it.
                    this._facade.SetInterestOnInstrument(this.ViewId, value.SerialNumber, true);
                }

                // A simulator that is not among the found connected instruments is connected
                // first. SetSimulatorConnection then calls OnInstrumentChanged itself, so it is
                // not called twice.
                if (this.Instrument.IsSimulator && !this.FoundInstruments.Any(i => i.SerialNumber == this.Instrument.SerialNumber))
                {
                    this.SetSimulatorConnection(true);
                }
                else
                {
                    this.OnInstrumentChanged();
                }
            }
        }

        /// <summary>
        /// Gets the instrument modules comma separated list in a form like Incubator, Dispenser, Luminometer Module.
        /// </summary>
        /// <value>The instrument modules.</value>
        public string InstrumentModules
        {
            get
            {
                var modules = this.Instrument != null
                                  ? this.Instrument.GetInstrumentModules(true, true).OrderBy(x => x.Name).Select(
                                      x => x.Name).ToList()
                                  : new List<string>();
                return string.Join(", ", modules);
            }
        }

        /// <summary>Gets or sets a value indicating whether [is instrument connected].</summary>
        /// <value><c>true</c> if [is instrument connected]; otherwise, <c>false</c>.</value>
        public bool IsInstrumentConnected
        {
            get { return this.Get<bool>(); }
            set
            {
                this.Set(value);

                // The inverse property is derived, so it must be raised together with this one.
                this.OnPropertyChanged(() => this.IsInstrumentDisconnected);
            }
        }

        /// <summary>Gets or sets the instrument tooltip.</summary>
        /// <value>The instrument tooltip.</value>
        public string InstrumentToolTip
        {
            get;
            private set;
        }

        /// <summary>Gets or sets a value indicating whether this instance is enabled.</summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get { return this.Get<bool>(); }

            set { this.Set(value); }
        }

        /// <summary>
        /// Gets or sets the state of the instrument
        /// </summary>
        /// <value>The state.</value>
        public InstrumentState InstrumentState
        {
            get
            {
                return this.Get<InstrumentState>();
            }

            set
            {
                this.Set(value);
                // The tooltip is the localized state name, and it is kept in step with every state
                // change.
                this.InstrumentToolTip = this._enumToLocalizedStringConverter.Convert(value, typeof(InstrumentState), null, CultureInfo.InvariantCulture).ToString();
                this.OnPropertyChanged(() => this.InstrumentToolTip);
            }
        }

        /// <summary>Gets the instrument temperature.</summary>
        /// <value>The instrument temperature.</value>
        public string InstrumentTemperature
        {
            get
            {
                return this.TemperatureValueToString(this.GetCurrentTemperature());
            }
        }

        /// <summary>
        /// Gets the target incubator temperature.
        /// </summary>
        public string TargetIncubatorTemperature
        {
            get
            {
                return this.TemperatureValueToString(this._targetIncubatorTemperature);
            }
        }

        /// <summary>Gets the oxygen level.</summary>
        /// <value>The oxygen level.</value>
        public string OxygenLevel
        {
            get
            {
                // The current level is shown only when a target exists. Without a target, "---" is
                // shown even if a reading has been received.
                if (!this.IsValueSet(this._targetO2))
                {
                    return InstrumentViewModel.StatusNotAvailableValue;
                }

                return this.ValueToString(this._currentO2);
            }
        }

        /// <summary>
        /// Gets the target oxygen level.
        /// </summary>
        public string TargetOxygenLevel
        {
            get
            {
                return this.ValueToString(this._targetO2);
            }
        }

        /// <summary>Gets the carbon dioxide level.</summary>
        /// <value>The carbon dioxide level.</value>
        public string CarbonDioxideLevel
        {
            get
            {
                if (!this.IsValueSet(this._targetCO2))
                {
                    return InstrumentViewModel.StatusNotAvailableValue;
                }

                return this.ValueToString(this._currentCO2);
            }
        }

        /// <summary>
        /// Gets the target carbon dioxide level.
        /// </summary>
        public string TargetCarbonDioxideLevel
        {
            get
            {
                return this.ValueToString(this._targetCO2);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the temperature controls are visible.
        /// </summary>
        private bool HasIncubatorModule
        {
            get
            {
                return this.Get<bool>();
            }

            set
            {
                this.Set(value);

                this.NotifyTemperaturesChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the gas controls are visible.
        /// </summary>
        private bool HasGasModule
        {
            get
            {
                return this.Get<bool>();
            }

            set
            {
                this.Set(value);

                this.NotifyO2AndCO2Changed();
            }
        }

        /// <summary>Gets a value indicating whether this instance is temperature visible.</summary>
        public bool IsTemperatureVisible
        {
            get
            {
                return this.HasIncubatorModule;
            }
        }

        /// <summary>
        /// Gets the incubator status description visible on ui
        /// <seealso cref="InstrumentViewModel.HasIncubatorModule"/>
        /// </summary>
        public string IncubatorStatusDescription
        {
            get
            {
                if (!this.IsTemperatureValueSet(this._targetIncubatorTemperature))
                {
                    return Resources.SessionModule.InstrumentControlIncubatorOffStatus;
                }

                return Resources.SessionModule.InstrumentControlIncubatorOnStatus;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is target temperature visible.
        /// </summary>
        public bool IsTargetTemperatureVisible
        {
            get
            {
                // The target line appears only when the incubator is shown, a target is set, and
                // the target differs from the current reading by more than TargetThreshold. For
                // example, a target of 37.0 against a current 36.5 hides it (a difference of 0.5),
                // while a current 35.5 shows it (a difference of 1.5).
                return this.IsTemperatureVisible && this.IsTemperatureValueSet(this._targetIncubatorTemperature) && Math.Abs(this._targetIncubatorTemperature - this.GetCurrentTemperature()) > InstrumentViewModel.TargetThreshold;
            }
        }

        /// <summary>Gets a value indicating whether this instance is current o2 visible.</summary>
        public bool IsCurrentO2Visible
        {
            get
            {
                return this.HasGasModule;
            }
        }

        /// <summary>Gets a value indicating whether this instance is target o2 visible.</summary>
        public bool IsTargetO2Visible
        {
            get
            {
                if (!this.IsCurrentO2Visible)
                {
                    return false;
                }

                // If the target is known but no current reading has arrived yet, the current value
                // is NaN and the difference test below would be false. The target is shown anyway,
                // so the user still sees what was requested.
                if (this.IsValueSet(this._targetO2) && !this.IsValueSet(this._currentO2))
                {
                    return true;
                }

                // When the current value is NaN, Math.Abs returns NaN and the comparison is false.
                // The earlier branch covers that case.
                return this.IsValueSet(this._targetO2) && Math.Abs(this._targetO2 - this._currentO2) > InstrumentViewModel.TargetThreshold;
            }
        }

        /// <summary>Gets a value indicating whether this instance is current co2 visible.</summary>
        public bool IsCurrentCO2Visible
        {
            get
            {
                return this.HasGasModule;
            }
        }

        /// <summary>Gets a value indicating whether this instance is target co2 visible.</summary>
        public bool IsTargetCO2Visible
        {
            get
            {
                if (!this.IsCurrentCO2Visible)
                {
                    return false;
                }

                if (this.IsValueSet(this._targetCO2) && !this.IsValueSet(this._currentCO2))
                {
                    return true;
                }

                return this.IsValueSet(this._targetCO2) && Math.Abs(this._targetCO2 - this._currentCO2) > InstrumentViewModel.TargetThreshold;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is run visible.
        /// </summary>
        /// <value><c>true</c> if this instance is run visible; otherwise, <c>false</c>.</value>
        public bool IsRunCmdVisible
        {
            get { return this.Get<bool>(); }
            private set { this.Set(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is rerun visible.
        /// </summary>
        /// <value><c>true</c> if this instance is rerun visible; otherwise, <c>false</c>.</value>
        public bool IsRerunCmdVisible
        {
            get { return this.Get<bool>(); }
            private set { this.Set(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is abort visible.
        /// </summary>
        /// <value><c>true</c> if this instance is abort visible; otherwise, <c>false</c>.</value>
        public bool IsAbortCmdVisible
        {
            get { return this.Get<bool>(); }
            private set { this.Set(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is Prime/Empty button visible.
        /// </summary>
        /// <value><c>true</c> if this instance is in run mode; otherwise, <c>false</c>.</value>
        public bool IsPrimeAndEmptyVisible
        {
            get
            {
                return this.Get<bool>();
            }

            set
            {
                this.Set(value);
            }
        }

        /// <summary>Gets or sets a value indicating whether this instance is extra op controls enab/dis.</summary>
        /// <value><c>true</c> if this instance is extra op controls enabled; otherwise, <c>false</c>.</value>
        public bool IsExtraOpControlsEnabled
        {
            get
            {
                return this.Get<bool>();
            }

            set
            {
                this.Set(value);

                // Disabling also closes any open temperature or gas popup, so no change can be
                // submitted in a state that does not allow it.
                if (!value)
                {
                    // if the temperature / co2 is disabled, then close the popups
                    this.TemperaturePopup.Close(false);
                    this.GasPopup.Close(false);
                }
            }
        }

        /// <summary>Gets the in the time of execution.</summary>
        /// <value>The in the time of execution.</value>
        public bool IsInstrumentDisconnected
        {
            get { return !this.IsInstrumentConnected; }
        }

        /// <summary>Gets the execute command.</summary>
        /// <value>The execute CMD.</value>
        public RelayCommand ExecuteCmd { get; private set; }

        /// <summary>Gets the rerun command.</summary>
        /// <value>The rerun CMD.</value>
        public RelayCommand RerunCmd { get; private set; }

        /// <summary>Gets the abort command.</summary>
        /// <value>The abort CMD.</value>
        public RelayCommand AbortCmd { get; private set; }

        /// <summary>Gets the plate out command.</summary>
        /// <value>The plate out CMD.</value>
        public RelayCommand PlateOutCmd { get; private set; }

        /// <summary>Gets the plate in command.</summary>
        /// <value>The plate in CMD.</value>
        public RelayCommand PlateInCmd { get; private set; }

        /// <summary>
        /// Gets the prime / empty command.
        /// </summary>
        public RelayCommand PrimeEmptyCommand { get; private set; }

        /// <summary>
        /// Gets the temperature instrument popup.
        /// </summary>
        public InstrumentTemperaturePopup TemperaturePopup { get; private set; }

        /// <summary>
        /// Gets the gas control instrument popup
        /// </summary>
        public InstrumentGasPopup GasPopup { get; private set; }

        /// <summary>
        /// Closes the connection to the devices, called when the viewmodel is closed
        /// </summary>
        public override void Close()
        {
            this.RemoveFacadeListeners();

            if (this.Instrument != null)
            {
                // Dropping this view's interest must come before the AnyInterestOnInstrument check
                // below.
                this._facade.SetInterestOnInstrument(this.ViewId, this.Instrument.SerialNumber, false);

                // The connection is closed only when no other view still holds interest in the
                // instrument, it is connected, and its product id is neither 374 nor 392. Interest
                // for this view is dropped first so that AnyInterestOnInstrument does not count
                // this view.
                if (!this._facade.AnyInterestOnInstrument(this.Instrument.SerialNumber) && this.IsInstrumentConnected && this.Instrument.InstrumentType.ProductId != 374 && this.Instrument.InstrumentType.ProductId != 392)
                {
                    this._facade.CloseConnection(this.Instrument.SerialNumber, false);
                }
            }
        }

        /// <summary>
        /// Locks the instrument to prevent other instrument to be selected and disables the add/remove devices
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        public void Lock(Instrument instrument)
        {
            this.IsEnabled = false;

            if (this._facade != null)
            {
                this._facade.GetKnownInstrumentsEvent -= this.FacadeGetKnownInstrumentsEvent;
                this._facade.GetConnectedInstrumentsEvent -= this.FacadeGetConnectedInstrumentsEvent;
            }

            this._instruments = new ObservableCollection<Instrument> { instrument };
            this.Instrument = instrument;
        }

        /// <summary>
        /// Enables or disables instrument notifications based on the parameter.
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> enables notifications, otherwise disables notifications.</param>
        public void InstrumentNotificationsEnabled(bool enabled)
        {
            // Enabling twice replaces the field without disposing the earlier subscription.
            // Callers are expected to disable before enabling again.
            if (enabled)
            {
                if (this._facade != null)
                {
                    // The filter is evaluated per response against the current selection, so
                    // changing the instrument redirects the stream without resubscribing. Only
                    // temperature, gas and message responses pass.
                    this._responseObservable = this._facade.Responses.Where(resp => this.Instrument != null && resp.Item1 == this.Instrument.SerialNumber && (resp.Item2.CommandType == CommandType.Temperatures || resp.Item2.CommandType == CommandType.Oxygen || resp.Item2.CommandType == CommandType.Message)).Subscribe(resp =>
                    {
                        if (resp.Item2.CommandType == CommandType.Temperatures)
                        {
                            // Proper response
                            this.UpdateCurrentTemperatures(resp.Item2.IncubatorTemperature, resp.Item2.CuvetteTemperature);
                        }
                        else if (resp.Item2.CommandType == CommandType.Oxygen)
                        {
                            // OxygenLevel / CarbonDioxideLevel
                            this.UpdateCurrentO2AndCO2(resp.Item2.OxygenLevel, resp.Item2.CarbonDioxideLevel);
                        }
                        else
                        {
                            //  Not the expected type - Info
                            this._eventAggregator.GetEvent<SendMessage>().Publish(new SendMessagePayload { Message = resp.Item2.ResponseString, SendMessageType = SendMessagePayload.MessageType.Information });
                        }
                    });
                }
            }
            else
            {
                if (this._responseObservable != null)
                {
                    this._responseObservable.Dispose();
                }

                // Disabling also clears the status bar text, with an empty message.
                this._eventAggregator.GetEvent<StatusBarMessage>().Publish(string.Empty);
            }
        }

        /// <summary>
        /// Notifies the commands to update activity based on the selected instrument.
        /// Call when no instrument is selected.
        /// </summary>
        public void NotifyCanExecute()
        {
            DispatcherHelper.Execute(() =>
            {
                this.ExecuteCmd.RaiseCanExecuteChanged();
                this.AbortCmd.RaiseCanExecuteChanged();
                this.RerunCmd.RaiseCanExecuteChanged();
                this.PlateInCmd.RaiseCanExecuteChanged();
                this.PlateOutCmd.RaiseCanExecuteChanged();
                this.OnPropertyChanged(() => this.IsBusy);
            });
        }

        /// <summary>
        /// Updates the plate template and set the instrument cuvette or regular mode
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        public void UpdatePlateTemplate(PlateTemplate plateTemplate)
        {
            if (plateTemplate == null)
            {
                return;
            }

            this._plateTemplate = plateTemplate;
            this.CuvetteActive = plateTemplate.Type == PlateTemplateType.Cuvette;
        }

        /// <summary>
        /// Updates the protocol rules.
        /// </summary>
        /// <param name="protocolRules">The protocol rules.</param>
        public void UpdateProtocolRules(IProtocolRules protocolRules)
        {
            if (protocolRules != null)
            {
                this._rules = protocolRules;
            }
        }

        /// <summary>
        /// Sessions the executed.
        /// </summary>
        public void SessionExecuted()
        {
            // IsBusy is raised again explicitly so that bindings refresh even if the setter raises
            // nothing on an unchanged value.
            this.IsBusy = false;
            this.SetActiveMainButton(ActiveMainButton.Rerun);
            this.OnPropertyChanged(() => this.IsBusy);
        }

        /// <summary>
        /// Opens the temperature popup.
        /// </summary>
        public void OpenTemperaturePopup()
        {
            this.TemperaturePopup.Update(this._rules, this.IsTemperatureValueSet(this._targetIncubatorTemperature), this._targetIncubatorTemperature);
            this.TemperaturePopup.IsOpen = true;
        }

        /// <summary>
        /// Sets the revelant button to be active, the rest are deactivated.
        /// </summary>
        /// <param name="instrumentActiveButton">The instrument active button.</param>
        public void SetActiveMainButton(ActiveMainButton instrumentActiveButton)
        {
            switch (instrumentActiveButton)
            {
                case ActiveMainButton.Run:
                    this.IsAbortCmdVisible = false;
                    this.IsRunCmdVisible = true;
                    this.IsRerunCmdVisible = false;
                    break;
                case ActiveMainButton.Abort:
                    this.IsAbortCmdVisible = true;
                    this.IsRunCmdVisible = false;
                    this.IsRerunCmdVisible = false;
                    break;
                case ActiveMainButton.Rerun:
                    this.IsAbortCmdVisible = false;
                    this.IsRunCmdVisible = false;
                    this.IsRerunCmdVisible = true;
                    break;
                case ActiveMainButton.None:
                    this.IsAbortCmdVisible = false;
                    this.IsRunCmdVisible = false;
                    this.IsRerunCmdVisible = false;
                    break;
                default:
                    this.IsAbortCmdVisible = false;
                    this.IsRunCmdVisible = false;
                    this.IsRerunCmdVisible = false;
                    break;
            }

            // CanExecute refreshes are sent through the dispatcher because this may be called from
            // a background thread.
            DispatcherHelper.Execute(() =>
            {
                this.ExecuteCmd.RaiseCanExecuteChanged();
                this.AbortCmd.RaiseCanExecuteChanged();
                this.RerunCmd.RaiseCanExecuteChanged();
                this.PlateInCmd.RaiseCanExecuteChanged();
                this.PlateOutCmd.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Opens the gas popup.
        /// </summary>
        internal void OpenGasPopup()
        {
            this.GasPopup.Update(this._rules, this.IsValueSet(this._targetO2), this._targetO2, this.IsValueSet(this._targetCO2), this._targetCO2);
            this.GasPopup.IsOpen = true;
        }

        /// <summary>
        /// Releases the facade listeners and the popups.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Listeners and popups are released only once, and only on an explicit dispose. The
            // base class always runs.
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (this._facade != null)
                    {
                        this.RemoveFacadeListeners();
                    }

                    // Handlers are detached before the popups are disposed, so a late
                    // ValuesChanged event cannot send a procedure.
                    this.TemperaturePopup.ValuesChanged -= this.TemperaturePopup_ValuesChanged;
                    this.GasPopup.ValuesChanged -= this.GasPopup_ValuesChanged;
                    this.TemperaturePopup.Dispose();
                    this.GasPopup.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Validates the instrument against the plate template and the protocol rules, asking the user where needed.
        /// </summary>
        /// <param name="value">The instrument.</param>
        /// <returns><c>true</c> if the instrument may be selected; otherwise, <c>false</c>.</returns>
        protected bool ValidateInstrument(Instrument value)
        {
            // Without a plate template, only the protocol rules are checked, and _rules must not
            // be null here.
            if (this._plateTemplate != null)
            {
                if (this._plateTemplate.Type == PlateTemplateType.Cuvette)
                {
                    // Cuvette templates need product id 1510, 1530 or 1540 with a cuvette
                    // installed. Otherwise the user must confirm the choice, and the default
                    // answer is No.
                    if ((value.InstrumentType.ProductId != 1510 && value.InstrumentType.ProductId != 1540 && value.InstrumentType.ProductId != 1530) || !value.IsCuvetteInstalled())
                    {
                        if (ValidationHelper.ShowMessageBoxQuestion(Resources.SessionModule.InstrumentSelectionCuvetteValidationMessage, Resources.SessionModule.InstrumentSelection, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            return false;
                        }
                    }
                }

                // Product id 357 with a 384-well plate and no incubator installed needs
                // confirmation, as does any type not listed in the template. Because the checks
                // are separate, both questions may appear one after the other.
                if (value.InstrumentType.ProductId == 357 && this._plateTemplate.Type == PlateTemplateType.Plate && this._plateTemplate.WellCount == 384 && !value.IsIncubatorInstalled() && ValidationHelper.ShowMessageBoxQuestion(Resources.SessionModule.InstrumentSelectionTemplateValidationMessage, Resources.SessionModule.InstrumentSelection, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    return false;
                }

                if (!this._plateTemplate.InstrumentTypes.Any(t => t.ProductId == value.InstrumentType.ProductId) && ValidationHelper.ShowMessageBoxQuestion(Resources.SessionModule.InstrumentSelectionTemplateValidationMessage, Resources.SessionModule.InstrumentSelection, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            // A missing bottom optic is only reported to the user. It does not block the
            // selection.
            if (this._rules.IsBottomOpticsMeasurementsInCurrentProtocol() && !value.IsBottomOpticsInstalled())
            {
                ValidationHelper.ShowMessageBox(Resources.SessionModule.InstrumentHasNoBottomOptics_ProtocolHasBottomMeasurement, Resources.SessionModule.InstrumentSelection, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return true;
        }

        /// <summary>
        /// Format a percentage.
        /// </summary>
        /// <param name="value">value to format.</param>
        /// <returns>formatted string.</returns>
        private static string FormatPercentage(decimal? value)
        {
            if (value.HasValue)
            {
                // Formats with at least one integer digit and one decimal. For example, 5 gives
                // 5.0 and 0.25 gives 0.3.
                return value.Value.ToString("#0.0");
            }

            return InstrumentViewModel.StatusNotAvailableValue;
        }

        /// <summary>
        /// Runs the plate In/Out.
        /// </summary>
        /// <param name="runOut">if set to <c>true</c> [run out].</param>
        private void RunPlateInOut(bool runOut)
        {
            // true moves the plate out through Remove, and false moves it in through Insert.
            var conf = runOut ? new InstrumentProcedure(InstrumentAsyncProcedures.Remove) : new InstrumentProcedure(InstrumentAsyncProcedures.Insert);

            this._facade.ExecuteInstrumentProcedure(this.Instrument.SerialNumber, conf);
        }

        /// <summary>
        /// Prime or empty commands invoke.
        /// </summary>
        /// <param name="prime">if set to <c>true</c> [prime].</param>
        private void PrimeEmpty(bool prime)
        {
            // A new dialog model is created on each invocation, and its theme is copied from this
            // view. The parameter picks priming when true and emptying when false.
            this.PrimeEmptyViewModel = new PrimeEmptyViewModel(o => this.UpdatePrimeEmptyInfo(), prime, this._facade, this.Instrument, _eventAggregator) { Theme = this.Theme, IsOpen = true, };
        }

        /// <summary>
        /// Updates the prime empty information.
        /// </summary>
        private void UpdatePrimeEmptyInfo()
        {
        }

        /// <summary>
        /// Removes the facade listeners.
        /// </summary>
        private void RemoveFacadeListeners()
        {
            this._facade.GetKnownInstrumentsEvent -= this.FacadeGetKnownInstrumentsEvent;
            this._facade.GetConnectedInstrumentsEvent -= this.FacadeGetConnectedInstrumentsEvent;
            this._facade.InstrumentInfoUpdate -= this.FacadeInstrumentInfoUpdate;
            this._facade.InstrumentError -= this.FacadeInstrumentError;
            this._facade.RemoveInstrumentEvent -= this.FacadeRemoveInstrumentEvent;
            this._facade.InstrumentUpdated -= this.FacadeInstrumentUpdated;
            this._facade.InstrumentProcedure -= this._facade_InstrumentProcedure;

            // The response subscription is released together with the events, so readings stop
            // once the view closes.
            if (this._responseObservable != null)
            {
                this._responseObservable.Dispose();
            }
        }

        /// <summary>
        /// Sets the facade listeners.
        /// </summary>
        private void SetFacadeListeners()
        {
            this._facade.GetKnownInstrumentsEvent += this.FacadeGetKnownInstrumentsEvent;
            this._facade.GetConnectedInstrumentsEvent += this.FacadeGetConnectedInstrumentsEvent;
            this._facade.InstrumentInfoUpdate += this.FacadeInstrumentInfoUpdate;
            this._facade.InstrumentError += this.FacadeInstrumentError;
            this._facade.RemoveInstrumentEvent += this.FacadeRemoveInstrumentEvent;
            this._facade.InstrumentUpdated += this.FacadeInstrumentUpdated;
            this._facade.InstrumentProcedure += this._facade_InstrumentProcedure;
        }

        /// <summary>
        /// Handles the InstrumentProcedure event of the instrument facade.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void _facade_InstrumentProcedure(object sender, InstrumentProcedureEventArgs e)
        {
            // Procedure results are matched to the selection by serial number, ignoring case.
            // Blank serial numbers on either side are ignored.
            if (string.IsNullOrWhiteSpace(e.SerialNumber) || this.Instrument == null || string.IsNullOrWhiteSpace(this.Instrument.SerialNumber) || !e.SerialNumber.Equals(this.Instrument.SerialNumber, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            if (e.IsErrorsOrWarnings)
            {
                var icon = MessageBoxImage.Warning;
                if (e.IsError)
                {
                    icon = MessageBoxImage.Error;
                }

                // The first message from the instrument is shown when present. Otherwise a generic
                // error text is shown. The icon is Error when IsError is set, and Warning
                // otherwise.
                var msg = Resources.SessionModule.InstrumentError;
                if (e.Messages != null && e.Messages.Any())
                {
                    msg = e.Messages.First();
                }

                DispatcherHelper.Execute(() => DXMessageBox.Show(msg, string.Empty, MessageBoxButton.OK, icon));
            }
        }

        /// <summary>
        /// Handles the update of the instrument.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The updated instrument.</param>
        private void FacadeInstrumentUpdated(object sender, Instrument e)
        {
            // Updates for other instrument types are ignored. A view with no selection or an empty
            // list has nothing to refresh.
            if (this.Instruments.Count == 0 || this.Instrument == null || e.InstrumentType.Id != this.Instrument.InstrumentType.Id)
            {
                return;
            }

            // Only the live, non-snapshot entry is updated in place. A snapshot entry keeps its
            // recorded data.
            var inst = this.Instruments.FirstOrDefault(i => !i.IsSnapshot && i.SerialNumber == e.SerialNumber);

            DispatcherHelper.Execute(() =>
            {
                // Update the instruments
                inst?.ReplaceWith(e);

                // The collection is rebuilt and announced so that bound lists re-read the replaced
                // instrument data, since ReplaceWith alone raises no collection change.
                this.Instruments = new ObservableCollection<Instrument>(this.Instruments.ToList());
                this.OnPropertyChanged(() => this.Instruments);

                if (this.Instrument.SerialNumber == e.SerialNumber)
                {
                    // always update the instrument temperature
                    this.UpdateTargetIncubatorTemperature(e.SerialNumber);

                    // always update the instrument target o2
                    this.UpdateTargetO2AndCO2(e.SerialNumber);

                    // A snapshot selection keeps its recorded content. Only a live selection takes
                    // the new data.
                    if (!this.Instrument.IsSnapshot)
                    {
                        // Saves the current content ids into the instrument object
                        this.Instrument.ReplaceWith(e);
                    }

                    this.InstrumentChanged?.Invoke(this, new InstrumentInfoEventArgs());
                }
            });
        }

        /// <summary>
        /// Handles the remove instrument event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GenericEvent{String}" /> instance containing the event data.</param>
        private void FacadeRemoveInstrumentEvent(object sender, GenericEvent<string> e)
        {
            // SingleOrDefault assumes serial numbers are unique in the list and throws if one
            // appears twice.
            var i = this.Instruments.SingleOrDefault(i2 => i2.SerialNumber == e.Result);

            if (i != null)
            {
                this.Instruments.Remove(i);

                if (this.Instrument != null && this.Instrument.SerialNumber == i.SerialNumber)
                {
                    // When the selected instrument is removed, the first remaining one is
                    // selected. If the list is now empty, FirstOrDefault gives null, and the
                    // setter ignores null, so the old selection stays.
                    this.Instrument = this.Instruments.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Handles the communication error.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CommunicationMessageEventArgs" /> instance containing the event data.</param>
        private void FacadeInstrumentError(object sender, CommunicationMessageEventArgs e)
        {
            // Connection loss or an unmatched port marks the instrument as not connected. Other
            // message types are ignored here.
            if (this.Instrument == null || e.SerialNumber != this.Instrument.SerialNumber)
            {
                return;
            }

            if (e.Type == CommunicationMessageType.ConnectionLost || e.Type == CommunicationMessageType.UnmatchedPort)
            {
                this.IsInstrumentConnected = false;
                this.InstrumentState = InstrumentState.NotInitialized;
                this.OnPropertyChanged(() => this.ImageSource);
            }
        }

        /// <summary>
        /// Updates the info of the instrument.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="InstrumentInfoEventArgs" /> instance containing the event data.</param>
        private void FacadeInstrumentInfoUpdate(object sender, InstrumentInfoEventArgs e)
        {
            if (e.Instrument == null)
            {
                return;
            }

            this.UpdateConnectedInsturment(e.Instrument);

            // Initialize the connection once the instrument reports it is connected
            if (this.InstrumentState == InstrumentState.Connected && e.Instrument.SerialNumber == this.Instrument.SerialNumber && e.Instrument.State == InstrumentState.Connected)
            {
                DispatcherHelper.ExecuteInBackground(() => this._facade.InitializeConnection(this.Instrument.SerialNumber));
            }

            // An update for a different serial may mean an instrument appeared or changed, so the
            // known list is reloaded. Reloading filters by type, so only matching instruments are
            // added.
            if (this.Instrument != null && e.Instrument.SerialNumber != this.Instrument.SerialNumber)
            {
                this._facade.GetKnownInstruments();
            }
        }

        /// <summary>
        /// Handles the get known instruments event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GenericEvent{IEnumerable{Instrument}}" /> instance containing the event data.</param>
        private void FacadeGetKnownInstrumentsEvent(object sender, GenericEvent<IEnumerable<Instrument>> e)
        {
            // A snapshot selection keeps its list fixed, so that refreshes from the facade do not
            // replace or remove the snapshot.
            if (this.Instrument != null && this.Instrument.IsSnapshot)
            {
                return;
            }

            this.UpdateInstrumentsList(e.Result.ToList());
        }

        /// <summary>
        /// Handles the GetConnnectionsInfo event of the connection handler
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void FacadeGetConnectedInstrumentsEvent(object sender, GenericEvent<IEnumerable<InstrumentInfo>> e)
        {
            this.FoundInstruments = e.Result ?? new List<InstrumentInfo>();
        }

        /// <summary>Updates the instruments list.</summary>
        /// <param name="allInstruments">all instruments.</param>
        private void UpdateInstrumentsList(IEnumerable<Instrument> allInstruments)
        {
            // This merges by serial number. New instruments of this type are appended, existing
            // entries keep their object identity so the selection stays bound, and entries no
            // longer reported are removed.
            var serialNumbersList = new HashSet<string>(this.Instruments.ToList().Select(s => s.SerialNumber));
            var loadedInstruments = allInstruments
                .Where(i => i.InstrumentType.Id == this.InstrumentType.Id)
                .ToList();

            foreach (var instrument in loadedInstruments)
            {
                if (!serialNumbersList.Contains(instrument.SerialNumber))
                {
                    this.Instruments.Add(instrument);
                }
            }

            var detectedSerialNumbers = new HashSet<string>(loadedInstruments.Select(s => s.SerialNumber));

            // Remove instruments with the same type that are not detected
            foreach (var instrumentToRemove in this.Instruments.ToList().Where(instrument => !detectedSerialNumbers.Contains(instrument.SerialNumber)))
            {
                // Remove instruments which are not found
                this.Instruments.Remove(instrumentToRemove);
            }
        }

        /// <summary>
        /// Updates the instruments connection states on instrument change.
        /// </summary>
        /// <param name="connectedInstruments">The connected instruments.</param>
        private void UpdateConnectionButtonsStatesOnInstrumentChange(IList<InstrumentInfo> connectedInstruments)
        {
            if (this.Instrument != null && connectedInstruments.Any(x => x.SerialNumber == this.Instrument.SerialNumber))
            {
                this.UpdateConnectedInsturment(connectedInstruments.SingleOrDefault(x => x.SerialNumber == this.Instrument.SerialNumber));
            }
            else
            {
                this.IsInstrumentConnected = false;

                // A snapshot that is not found is shown as Disconnected, while a live instrument
                // is shown as NotInitialized. This picks different icons.
                if (this.Instrument != null && this.Instrument.IsSnapshot)
                {
                    this.InstrumentState = InstrumentState.Disconnected;
                }
                else
                {
                    this.InstrumentState = InstrumentState.NotInitialized;
                }

                this.OnPropertyChanged(() => this.ImageSource);
                this.SetControlVisibilities(this.Instrument);
                this.NotifyCanExecute();
            }
        }

        /// <summary>
        /// Updates the instruments connection states base on the current connection status
        /// </summary>
        /// <param name="info">The information of the connected instrument.</param>
        private void UpdateConnectedInsturment(InstrumentInfo info)
        {
            if (this.Instrument == null || this.Instrument.SerialNumber != info.SerialNumber)
            {
                return;
            }

            // HandshakeFailed and InOperationLocked count as not connected, so the commands that
            // depend on a connection are disabled.
            if (info.State == InstrumentState.HandshakeFailed || info.State == InstrumentState.InOperationLocked)
            {
                this.IsInstrumentConnected = false;
            }
            else if (info.State == InstrumentState.NotInitialized)
            {
                // When opening handshake is done again update the connected state
                // needs to be false (needed for proper command availability in handshake retry)
                this.IsInstrumentConnected = false;
            }
            else
            {
                this.IsInstrumentConnected = true;
            }

            // The state is assigned after IsInstrumentConnected so that the tooltip and icon
            // raised below use the final state.
            this.InstrumentState = info.State;

            this.OnPropertyChanged(() => this.ImageSource);
            this.SetControlVisibilities(this.Instrument);
            this.NotifyCanExecute();
        }

        /// <summary>
        /// Sets the simulator connection.
        /// </summary>
        /// <param name="connect">if set to <c>true</c> [connect].</param>
        private async void SetSimulatorConnection(bool connect)
        {
            bool? success = null;
            if (this._facade != null)
            {
                try
                {
                    if (connect)
                    {
                        success = await this._facade.ConnectSimulator(this.Instrument.SerialNumber);
                    }
                    else
                    {
                        // check for the other viewmodels which are needing the connection then disconnect
                        if (!this._facade.AnyInterestOnInstrument(this.Instrument.SerialNumber))
                        {
                            success = await this._facade.CloseConnection(this.Instrument.SerialNumber, false);
                        }
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
            }

            // OnInstrumentChanged runs after a connect attempt even if it failed, so the state,
            // icon and commands still refresh.
            if (connect)
            {
                this.OnInstrumentChanged();
            }

            // A message is shown only when a connect or disconnect was actually attempted. An
            // exception is reported as a failure.
            if (success.HasValue)
            {
                var message = connect ? Resources.SessionModule.InstrumentConnectionNotification : Resources.SessionModule.InstrumentDisconnectionNotification;
                message += " ";
                message += success.Value ? Resources.SessionModule.InstrumentConnectionSuccess : Resources.SessionModule.InstrumentConnectionFailed;

                var payload = new SendMessagePayload { Message = message, SendMessageType = success.Value ? SendMessagePayload.MessageType.Success : SendMessagePayload.MessageType.Error };
                this._eventAggregator.GetEvent<SendMessage>().Publish(payload);
            }
        }

        /// <summary>Verifies the instrument.</summary>
        /// <param name="instrument">The instrument.</param>
        /// <exception cref="System.Exception"></exception>
        private void VerifyInstrument(Instrument instrument)
        {
            // This only checks when the list has entries and the instrument has a real id. The
            // serial comparison ignores case.
            if (this.Instruments.Count > 0 && instrument != null && instrument.Id != Guid.Empty && !this.Instruments.Any(x => x.SerialNumber.Equals(instrument.SerialNumber, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new Exception("Instrument with Serial number'" + instrument.SerialNumber + "' not found in the session instruments");
            }
        }

        /// <summary>
        /// On instrument changed.
        /// </summary>
        private async void OnInstrumentChanged()
        {
            this.IsBusy = false;

            if (this._facade != null)
            {
                // The found list is refreshed before the connection state is derived, because the
                // state comes from it. A null result is replaced by an empty list.
                this.FoundInstruments = await this._facade.GetConnectedInstruments();
                this.FoundInstruments = this.FoundInstruments ?? new List<InstrumentInfo>();
                this.UpdateConnectionButtonsStatesOnInstrumentChange(this.FoundInstruments.ToList());
                this.UpdateTargetIncubatorTemperature(this.Instrument.SerialNumber);
                this.UpdateTargetO2AndCO2(this.Instrument.SerialNumber);

                // Readings and initialization apply only when the instrument is Connected or
                // Initialized. A found snapshot is promoted to Initialized so that its extra
                // controls and readings are available.
                if (this.InstrumentState == InstrumentState.Connected || this.InstrumentState == InstrumentState.Initialized)
                {
                    if (this.Instrument.IsSnapshot && this.FoundInstruments.Any(i => i.SerialNumber == this.Instrument.SerialNumber))
                    {
                        this.InstrumentState = InstrumentState.Initialized;
                    }

                    if (this.FoundInstruments.Any(i => i.SerialNumber == this.Instrument.SerialNumber))
                    {
                        // Single throws if the found list holds the serial twice. The Any check
                        // above only guards against none.
                        var info = this.FoundInstruments.Single(i => i.SerialNumber == this.Instrument.SerialNumber);

                        this.UpdateCurrentTemperatures(info.IncubatorTemperature, info.CuvetteTemperature);
                        this.UpdateCurrentO2AndCO2(info.OxygenLevel, info.CarbonDioxideLevel);
                    }

                    DispatcherHelper.ExecuteInBackground(() => this._facade.InitializeConnection(this.Instrument.SerialNumber));
                }
            }

            if (this.InstrumentChanged != null)
            {
                this.InstrumentChanged(this, new InstrumentInfoEventArgs());
            }

            // The property change notifications come last so that bindings read the state already
            // updated above.
            this.OnPropertyChanged(() => this.Instrument);
            this.OnPropertyChanged(() => this.InstrumentModules);
            this.OnPropertyChanged(() => this.ImageSource);
        }

        /// <summary>
        /// Gets the instrument image source string.
        /// </summary>
        /// <param name="size">The size may be 32,64.</param>
        /// <returns>The instrument image source for the specific instrument id at the specific state</returns>
        private string GetInstrumentImage(int size)
        {
            // Fallback icon used when no instrument is selected, or when the state matches none of
            // the cases below. Only the size placeholder is filled.
            var iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/Information_{0}.png";

            // The Instrument is null most of the times because is being loaded asynchronously from the data base for the first time. (and thanks to binding we can't wait for the data)
            if (this.Instrument != null)
            {
                string deviceName = string.Empty;
                // Product ids not listed leave deviceName empty, which gives a path with an empty
                // device part.
                switch (this.Instrument.InstrumentType.ProductId)
                {
                    case 3001:
                        deviceName = "Instrument_VSF";
                        break;

                    case 357:
                        deviceName = "Instrument_FC";
                        break;

                    case 1510:
                        deviceName = "Instrument_GO";
                        break;

                    case 1530:
                        deviceName = "Instrument_Sky";
                        break;

                    case 1540:
                        deviceName = "Instrument_accu";
                        break;

                    case 3020:
                        deviceName = "Instrument_Alpha";
                        break;

                    case 374:
                    case 392:
                        deviceName = "Instrument_Ascent";
                        break;
                }

                if (this.InstrumentState == InstrumentState.Connected)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.NotInitialized)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_NotConnected_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.InOperation)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_Busy_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.StartupChecksFailed)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_StartupChecksFailed_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.HandshakeFailed)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_HandshakeFailed_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.Initialized)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_Initialized_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.InOperationAndLocked)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_Locked_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.Unknown)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.Error)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_HandshakeFailed_{0}.png";
                }
                else if (this.InstrumentState == InstrumentState.Disconnected)
                {
                    iconParam = "/App.WpfUI.Common;component/Resources/Icons/{0}x{0}/{1}_NotConnected_{0}.png";
                }
                else
                {
                    // States not listed get the generic information icon.
                    return string.Format(iconParam, size);
                }

                return string.Format(iconParam, size, deviceName);
            }

            return string.Format(iconParam, size);
        }

        /// <summary>
        /// Check need for the connection closing.
        /// </summary>
        /// <param name="newInstrument">The new instrument.</param>
        /// <param name="oldInstrument">The old instrument.</param>
        private void CheckNeedForConnectionClosing(Instrument newInstrument, Instrument oldInstrument)
        {
            if (oldInstrument != null && this._facade != null)
            {
                this._facade.SetInterestOnInstrument(this.ViewId, oldInstrument.SerialNumber, false);

                // The old connection is closed only when the serial actually changes and the old
                // instrument was found in the Initialized state. Simulators go through
                // SetSimulatorConnection, which also reports success or failure to the user.
                if (newInstrument.SerialNumber != oldInstrument.SerialNumber && this.FoundInstruments.Any(i => i.SerialNumber == oldInstrument.SerialNumber) && this.FoundInstruments.Single(i => i.SerialNumber == oldInstrument.SerialNumber).State == InstrumentState.Initialized)
                {
                    if (oldInstrument.IsSimulator)
                    {
                        this.SetSimulatorConnection(false);
                    }
                    else if (!this._facade.AnyInterestOnInstrument(oldInstrument.SerialNumber))
                    {
                        this._facade.CloseConnection(oldInstrument.SerialNumber, false);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the control visibilities based on the geven instrument and on internal state
        /// </summary>
        /// <param name="value">The instrument.</param>
        private void SetControlVisibilities(Instrument value)
        {
            // tell me if is a dispenser
            this.IsPrimeAndEmptyVisible = value.HasDispenser();

            this.UpdateTempGasVisibility(value);
            this.UpdateExtraOpEnaDisStatus();
        }

        /// <summary>
        /// Updates gas/temp controls status based on the current instrument and internal state
        /// </summary>
        /// <param name="value">The instrument.</param>
        private void UpdateTempGasVisibility(Instrument value)
        {
            // Incubator and gas controls appear only in the Initialized, StartupChecksFailed and
            // InOperation states, and then only if the module is installed. All other listed
            // states hide them. Unlisted states keep the previous values.
            switch (this.InstrumentState)
            {
                default:
                    break;
                case InstrumentState.NotInitialized:
                case InstrumentState.Connected:
                case InstrumentState.HandshakeFailed:
                case InstrumentState.Disconnected:
                case InstrumentState.Error:
                case InstrumentState.Initializing:
                case InstrumentState.Unknown:
                case InstrumentState.InOperationLocked:
                case InstrumentState.InOperationAndLocked:
                    HasIncubatorModule = false;
                    HasGasModule = false;
                    break;

                case InstrumentState.Initialized:
                case InstrumentState.StartupChecksFailed:
                case InstrumentState.InOperation:
                    HasIncubatorModule = value.IsIncubatorInstalled();
                    HasGasModule = value.IsGasControlInstalled();
                    break;
            }
        }

        /// <summary>
        /// Updates extra op controls status based on the current instrument and internal state
        /// </summary>
        private void UpdateExtraOpEnaDisStatus()
        {
            // Extra operation controls are enabled only when Initialized or StartupChecksFailed.
            // InOperation shows the readings but disables changes. Disconnected is not listed, so
            // it keeps the previous value.
            switch (this.InstrumentState)
            {
                default:
                    break;

                case InstrumentState.NotInitialized:
                case InstrumentState.Connected:
                case InstrumentState.HandshakeFailed:
                case InstrumentState.Initializing:
                case InstrumentState.Error:
                case InstrumentState.InOperation:
                case InstrumentState.Unknown:
                case InstrumentState.InOperationLocked:
                case InstrumentState.InOperationAndLocked:
                    this.IsExtraOpControlsEnabled = false;
                    break;
                case InstrumentState.Initialized:
                case InstrumentState.StartupChecksFailed:
                    this.IsExtraOpControlsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Determines whether the instrument value is set (not NaN).
        /// </summary>
        /// <param name="value">value to check.</param>
        /// <returns><c>true</c> if value is set; otherwise, <c>false</c>.</returns>
        private bool IsValueSet(double value)
        {
            return !double.IsNaN(value);
        }

        /// <summary>
        /// Determines whether the instrument temperature is set (not NaN and not 0).
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if value is set; otherwise, <c>false</c>.</returns>
        private bool IsTemperatureValueSet(double value)
        {
            // A temperature of exactly 0 counts as unset, unlike gas levels, because the popup
            // writes 0 to mean no target. A real reading of 0.0 therefore also shows as "---".
            return !double.IsNaN(value) && Math.Abs(value) > 0;
        }

        /// <summary>
        /// Return current instrument value as string representation.
        /// </summary>
        /// <param name="value">value or NaN representing not captured value.</param>
        /// <returns>string representation of value or ---.</returns>
        private string ValueToString(double value)
        {
            if (!this.IsValueSet(value))
            {
                return InstrumentViewModel.StatusNotAvailableValue;
            }

            return value.ToString("#0.0");
        }

        /// <summary>
        /// Return temperature value as string representation.
        /// </summary>
        /// <param name="value">value or NaN representing not captured value.</param>
        /// <returns>string representation of value or ---.</returns>
        private string TemperatureValueToString(double value)
        {
            if (!this.IsTemperatureValueSet(value))
            {
                return InstrumentViewModel.StatusNotAvailableValue;
            }

            return value.ToString("#0.0");
        }


        /// <summary>
        /// Updates the current oxygen and carbon dioxide levels.
        /// </summary>
        /// <param name="o2">The oxygen.</param>
        /// <param name="co2">The carbon dioxide.</param>
        private void UpdateCurrentO2AndCO2(decimal? o2, decimal? co2)
        {
            // Missing readings become NaN, which the level getters display as "---".
            this._currentO2 = o2.HasValue ? Convert.ToDouble(o2.Value) : double.NaN;
            this._currentCO2 = co2.HasValue ? Convert.ToDouble(co2.Value) : double.NaN;

            this.NotifyO2AndCO2Changed();
        }

        /// <summary>
        /// Updates the target values of o2 and co2.
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <returns>updating task.</returns>
        private async Task UpdateTargetO2AndCO2(string serial)
        {
            var instrument = await this._facade.GetInstrument(serial);

            if (instrument == null)
            {
                this._targetO2 = double.NaN;
                this._targetCO2 = double.NaN;
            }
            else
            {
                var settings = instrument.GetExtraSettings();

                // Gas targets are stored in tenths of a percent, and int.MinValue marks no target.
                // For example, 50 becomes 5.0 and 209 becomes 20.9. A missing instrument or an
                // unset value becomes NaN.
                this._targetO2 = settings.GasControlOxygenLevel == int.MinValue ? double.NaN : settings.GasControlOxygenLevel / 10.0;
                this._targetCO2 = settings.GasControlCarbonDioxideLevel == int.MinValue ? double.NaN : settings.GasControlCarbonDioxideLevel / 10.0;
            }

            this.NotifyO2AndCO2Changed();
        }

        /// <summary>
        /// Notifies the o2 and co2 has changed.
        /// </summary>
        private void NotifyO2AndCO2Changed()
        {
            this.OnPropertyChanged(() => this.IsCurrentO2Visible);
            this.OnPropertyChanged(() => this.IsCurrentCO2Visible);

            this.OnPropertyChanged(() => this.IsTargetO2Visible);
            this.OnPropertyChanged(() => this.IsTargetCO2Visible);

            this.OnPropertyChanged(() => this.OxygenLevel);
            this.OnPropertyChanged(() => this.CarbonDioxideLevel);

            this.OnPropertyChanged(() => this.TargetOxygenLevel);
            this.OnPropertyChanged(() => this.TargetCarbonDioxideLevel);
        }

        /// <summary>
        /// Updates the current temperatures.
        /// </summary>
        /// <param name="incubatorTemperature">The incubator temperature.</param>
        /// <param name="cuvetteTemperature">The cuvette temperature.</param>
        private void UpdateCurrentTemperatures(double incubatorTemperature, double cuvetteTemperature)
        {
            this._currentIncubatorTemperature = incubatorTemperature;
            this._currentCuvetteTemperature = cuvetteTemperature;

            this.NotifyTemperaturesChanged();
        }

        /// <summary>
        /// Updates the target temperature.
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <returns>updating task.</returns>
        private async Task UpdateTargetIncubatorTemperature(string serial)
        {
            var instrument = await this._facade.GetInstrument(serial);

            // The instrument stores the set temperature in tenths of a degree, and int.MinValue
            // marks it as unset. For example, 375 becomes 37.5, and int.MinValue becomes NaN,
            // which shows as "---" and counts as incubator off.
            this._targetIncubatorTemperature = instrument == null ? double.NaN : instrument.IncubatorSetTemperature == int.MinValue ? double.NaN : instrument.IncubatorSetTemperature / 10.0;

            this.NotifyTemperaturesChanged();
        }

        /// <summary>
        /// Notifies the temperatures has changed.
        /// </summary>
        private void NotifyTemperaturesChanged()
        {
            this.OnPropertyChanged(() => this.IsTemperatureVisible);
            this.OnPropertyChanged(() => this.IsTargetTemperatureVisible);

            this.OnPropertyChanged(() => this.InstrumentTemperature);

            this.OnPropertyChanged(() => this.TargetIncubatorTemperature);
            this.OnPropertyChanged(() => this.IncubatorStatusDescription);
        }

        /// <summary>
        /// Gets the current temperature based on the current state of cuvette state
        /// </summary>
        /// <returns>current temperature</returns>
        private double GetCurrentTemperature()
        {
            // Cuvette templates report the cuvette temperature, and all other templates report the
            // incubator temperature.
            if (!this.CuvetteActive)
            {
                return this._currentIncubatorTemperature;
            }

            return this._currentCuvetteTemperature;
        }

        /// <summary>
        /// Update target temperature from popup.
        /// </summary>
        private void UpdateTargetTemperatureFromPopup()
        {
            var serial = this.Instrument.SerialNumber;
            // This converts the popup value back to the tenths format read in
            // UpdateTargetIncubatorTemperature. For example, 37.5 is sent as 375. When no target
            // is set, 0 is sent, and IsTemperatureValueSet treats 0 as unset, so the incubator
            // reads as off. Values above 3276.7 overflow Int16 and Convert.ToInt16 throws.
            var temp = Convert.ToInt16((this.TemperaturePopup.IsTargetTemperatureSet ? this.TemperaturePopup.TargetTemperature : 0.0m) * 10);

            this._facade.ExecuteInstrumentProcedure(serial, new ExtraDataUpdateProcedure(temp));
        }

        /// <summary>
        /// Update target gas values from popup.
        /// </summary>
        private void UpdateTargetGasValuesFromPopup()
        {
            var serial = this.Instrument.SerialNumber;

            // Gas targets go back as tenths with midpoint rounding away from zero. For example,
            // 20.95 becomes 209.5, which rounds to 210, and 20.94 becomes 209. A null value is
            // sent when the user leaves a gas without a target.
            var o2 = this.GasPopup.IsTargetO2Set ? (int?)Math.Round(this.GasPopup.TargetO2 * 10.0m, MidpointRounding.AwayFromZero) : null;
            var co2 = this.GasPopup.IsTargetCO2Set ? (int?)Math.Round(this.GasPopup.TargetCO2 * 10.0m, MidpointRounding.AwayFromZero) : null;

            this._facade.ExecuteInstrumentProcedure(serial, new ExtraDataUpdateProcedure(o2, co2));
        }

        /// <summary>
        /// Creates the popup instrument controls.
        /// </summary>
        private void CreatePopups()
        {
            // Both popups carry the view id, and this view is the only subscriber to their
            // changes.
            this.TemperaturePopup = new InstrumentTemperaturePopup(this.ViewId);
            this.TemperaturePopup.ValuesChanged += this.TemperaturePopup_ValuesChanged;

            this.GasPopup = new InstrumentGasPopup(this.ViewId);
            this.GasPopup.ValuesChanged += this.GasPopup_ValuesChanged;
        }

        /// <summary>
        /// Replaces the snapshot with non snapshot instrument.
        /// </summary>
        /// <param name="snapshot">The snapshot.</param>
        private async void ReplaceSnapshotWithNonSnapshotInstrument(Instrument snapshot)
        {
            var instrument = await this._facade.GetInstrument(snapshot.SerialNumber);

            if (instrument == null)
            {
                instrument = snapshot;
            }

            // Add the instrument to the local collection
            this._instruments.Add(instrument);

            // Select it from the dropdown.
            this.Instrument = instrument;
        }

        /// <summary>
        /// Handles the ValuesChanged event of the TemperaturePopup control, updates the target temperature.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void TemperaturePopup_ValuesChanged(object sender, EventArgs e)
        {
            this.UpdateTargetTemperatureFromPopup();
        }

        /// <summary>
        /// Handles the ValuesChanged event of the GasPopup control, updates the target gas values.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void GasPopup_ValuesChanged(object sender, EventArgs e)
        {
            this.UpdateTargetGasValuesFromPopup();
        }

        /// <summary>
        /// Checks if the current instrument is a simulator and asks the user for confirmation to run.
        /// </summary>
        /// <returns><see langword="true"/> if execution is confirmed, (or instrument is not a simulator), otherwise <see langword="false"/>.</returns>
        private bool CheckAndConfirmSimulatorRun()
        {
            // Non-simulators run without a prompt. A simulator needs an explicit Yes.
            return !this.Instrument.IsSimulator ||
                DXMessageBox.Show(Resources.SessionModule.ConfirmSimulatorRunMessage, Resources.SessionModule.ConfirmSimulatorRunCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
