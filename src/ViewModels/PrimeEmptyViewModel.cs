/*
 * Dialog view model that primes or empties the selected dispensers of one instrument. The
 * constructor picks a capability object from the instrument's product id, reads the dispenser
 * volume range from it, and lists the instrument's dispensers as unselected entries.
 * ExecuteCommand either sends a prime or empty procedure with the snapped volume for every
 * selected dispenser, or aborts a run already in progress. IsPrimingOrEmptying is the shared
 * running state: it is set when a run starts and cleared by abort or by the facade's procedure
 * events, and it gates ExecuteCommand. The facade event handler is attached in the constructor and
 * detached in Cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Alpha.Domain;
using Brimerel.MIP.Reader.Fluoroskan.Domain;
using Brimerel.MIP.Reader.FluoroskanFL.Domain;
using Brimerel.MIP.Reader.Luminoskan.Domain;
using Brimerel.MIP.Reader.VarioskanFlash.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using SessionModuleResources = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;
using InstrumentCapability = Brimerel.MIP.Reader.Luminoskan.Domain.InstrumentCapability;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public class PrimeEmptyViewModel : ChildWindowViewModelBase<bool>
    {
        private readonly IInstrumentFacade _facade;
        private readonly Instrument _instrument;
        /// <summary>
        /// Chosen once in the constructor; it is only used there to read the dispenser volume
        /// range.
        /// </summary>
        private IInsturmentCapability _capability;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Backs IsAborting; its setter also refreshes ExecutionText.
        /// </summary>
        private bool _aborting;
        /// <summary>
        /// Backs Volume and holds the value after the setter has snapped it to a step of
        /// VolumeIncrement.
        /// </summary>
        private uint _volume;

        public PrimeEmptyViewModel(Action<bool> acceptActionCallback,
            bool prime,
            IInstrumentFacade facade,
            Instrument instrument,
            IEventAggregator eventAggregator)
            : base(acceptActionCallback, Guid.NewGuid())
        {
            _facade = facade;
            _instrument = instrument;
            CancelCommand = new RelayCommand(o => Cancel());
            IsPrime = prime;
            Header = prime ? SessionModuleResources.PrimeEmptyHeaderPrime : SessionModuleResources.PrimeEmptyHeaderEmpty;
            ExecutionProgressVm = new ExecutionProgressCircleViewModel();
            Dispensers = new ObservableCollection<DispenserModel>();
            SpeedSelection = DispensingSpeedSelection.ReducedSpeed;//Default ReducedSpeed for priming
            // Ampersands are removed before the comparisons below; product id 374 alone does not
            // pick a capability, so this trimmed identifier tells the two 374 branches apart.
            var trimmedIdentifier = instrument.InstrumentType.Identifier.Replace("&", String.Empty);
            if (instrument.InstrumentType.ProductId == 3001)
            {
                _capability = new Brimerel.MIP.Reader.VarioskanFlash.Domain.InstrumentCapability(instrument);
            }
            else if (instrument.InstrumentType.ProductId == 3020)
            {
                _capability = new Brimerel.MIP.Reader.Alpha.Domain.InstrumentCapability(instrument);

            }
            else if (instrument.InstrumentType.ProductId == 374 && trimmedIdentifier=="Fluoroskan")
            {
                _capability = new Brimerel.MIP.Reader.Fluoroskan.Domain.InstrumentCapability(instrument);
            }
            else if (instrument.InstrumentType.ProductId == 374 && trimmedIdentifier == "FluoroskanFL")
           {
                _capability = new Brimerel.MIP.Reader.FluoroskanFL.Domain.InstrumentCapability(instrument);
            }
            else if (instrument.InstrumentType.ProductId == 392)
            {
                _capability = new Brimerel.MIP.Reader.Luminoskan.Domain.InstrumentCapability(instrument);
            }
            else
            {
                // Any other product id, or 374 with a different identifier, ends construction here
                // with an exception.
                throw new Exception(String.Format("Instrument type id: {0} not supported!", instrument.InstrumentType.ProductId));
            }
            uint @default;
            uint min;
            uint max;
            uint increment;
            // The prime flag is passed through, so priming and emptying can get different min,
            // max, increment and default volumes.
            _capability.GetDispenserPrimingVolumeRange(out min, out max, out increment, out @default, prime);

            // VolumeIncrement must be assigned before Volume, because the Volume setter divides by
            // it to snap the default onto a valid step.
            VolumeMax = max;
            VolumeMin = min;
            VolumeIncrement = increment;
            Volume = @default;

            // Subscribed for the dialog's lifetime; Cancel is the only place in this class that
            // detaches it.
            _facade.InstrumentProcedure += _facade_InstrumentProcedure;
            _eventAggregator = eventAggregator;
            _aborting = false;
            if (null != instrument)
            {
                // Dispensers are listed in ascending dispenser number; each display name is the
                // dispenser resource text, a space and the parameter name, built with one builder
                // that is cleared after each entry.
                var dispenserParameters = instrument.GetDispenserParameters().OrderBy(o => o.Dispenser).ToList();
                var prefix = new StringBuilder();
                foreach (var dispenserParameter in dispenserParameters)
                {
                    prefix.Append(SessionModuleResources.PrimeEmptyDispenser);
                    prefix.Append(" ");
                    prefix.Append(dispenserParameter.Name);
                    // Every dispenser starts unselected, so ExecuteCommand stays disabled until at
                    // least one is selected.
                    Dispensers.Add(new DispenserModel { Dispenser = dispenserParameter.Dispenser, IsSelected = false, Name = prefix.ToString() });
                    prefix.Clear();
                }
            }
            // Enabled only while at least one dispenser is selected and no prime or empty run is
            // in progress.
            ExecuteCommand = new RelayCommand(o => ExecutePrimeOrEmpty(), o => Dispensers.Any(c => c.IsSelected) && !IsPrimingOrEmptying);
        }

        public RelayCommand ExecuteCommand { get; set; }
        public ExecutionProgressCircleViewModel ExecutionProgressVm { get; private set; }
        public ObservableCollection<DispenserModel> Dispensers { get; set; }
        public DispensingSpeedSelection SpeedSelection { get { return Get<DispensingSpeedSelection>(); } set { Set(value); } }

        public bool IsPrime
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public uint VolumeIncrement
        {
            get { return Get<uint>(); }
            set { Set(value); }
        }

        public uint Volume
        {
            get { return _volume; }
            set
            {
                // Every assignment, bindings included, is snapped to a multiple of VolumeIncrement
                // before being stored and announced.
                _volume = ForceVolumeToClosestValidValue(value);
                OnPropertyChanged("Volume");
            }
        }

        public bool IsPrimingOrEmptying
        {
            get { return Get<bool>(); }
            set
            {
                Set(value);
                // OperationButtonHeader is re-announced whenever the running state flips, so bound
                // button text is reread.
                OnPropertyChanged(() => OperationButtonHeader);
            }
        }

        public bool IsAborting
        {
            get { return _aborting; }
            set
            {
                _aborting = value;
                // ExecutionText depends on the aborting flag, so bindings are told to reread it.
                OnPropertyChanged(() => ExecutionText);
            }
        }

        public string OperationButtonHeader { get { return Header; } }

        public string Header
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string ExecutionText
        {
            get
            {
                // The aborting text takes precedence over the prime or empty text.
                if (_aborting)
                {
                    return SessionModuleResources.PrimeEmptyAborting;
                }
                return
                    IsPrime
                        ? SessionModuleResources.PrimeEmptyPriming
                        : SessionModuleResources.PrimeEmptying;
            }
        }

        public uint VolumeMax
        {
            get { return Get<uint>(); }
            set { Set(value); }
        }

        public uint VolumeMin
        {
            get { return Get<uint>(); }
            set { Set(value); }
        }


        public override bool CanExecuteAcceptCommand()
        {
            return true;
        }

        private uint ForceVolumeToClosestValidValue(uint volume)
        {
            // Exact multiples pass unchanged; other values are divided into steps and rounded.
            // With increment 5, 12 gives 2.4 steps and becomes 10, and 13 gives 2.6 and becomes
            // 15; Math.Round rounds halves to the even step, so 7 with increment 2 gives 3.5
            // steps, rounds to 4 and becomes 8.
            if (volume % VolumeIncrement == 0)
            {
                return volume;
            }
            return (uint)Math.Round((double)volume / VolumeIncrement) * VolumeIncrement;

        }

        private void Cancel()
        {
            // Closing and detaching together stop later procedure events from reaching this
            // dialog.
            IsOpen = false;
            _facade.InstrumentProcedure -= _facade_InstrumentProcedure;
        }

        void _facade_InstrumentProcedure(object sender, InstrumentProcedureEventArgs e)
        {
            switch (e.Status)
            {
                // Start and plain completion events need no action.
                case InstrumentProcedureStatus.Started:
                case InstrumentProcedureStatus.Completed:
                    break;
                case InstrumentProcedureStatus.CompletedOrFailed:
                    // Only prime and empty procedures clear the running flag here; other
                    // procedures reported by the same facade are ignored.
                    if (e.Procedure == InstrumentAsyncProcedures.PrimeDispenser
                        || e.Procedure == InstrumentAsyncProcedures.EmptyDispenser)
                    {
                        IsPrimingOrEmptying = false;
                    }
                    break;
                case InstrumentProcedureStatus.Failed:
                    // A failure of any procedure clears the running flag; when it is marked as an
                    // error, its messages are joined, each followed by \n\r, and published as one
                    // error message.
                    IsPrimingOrEmptying = false;
                    var sb = new StringBuilder();
                    if (e.IsError)
                    {
                        foreach (string message in e.Messages)
                        {
                            sb.Append(message);
                            sb.Append("\n\r");
                        }
                        _eventAggregator.GetEvent<SendMessage>().Publish(new SendMessagePayload { Message = sb.ToString(), SendMessageType = SendMessagePayload.MessageType.Error });
                    }
                    break;
            }
        }

        private async Task ExecutePrimeOrEmpty()
        {
            // If a run is in progress the call aborts it instead: the aborting text is shown, the
            // facade is told to abort this instrument, and both flags are cleared only after the
            // AbortWaiter's Ready task completes.
            if (IsPrimingOrEmptying)
            {
                IsAborting = true;
                _facade.Abort(_instrument.SerialNumber);
                await new AbortWaiter(_instrument.SerialNumber, _facade).Ready();
                IsPrimingOrEmptying = false;
                IsAborting = false;
            }
            else
            {
                // The volume is snapped again before use, then the numbers of the selected
                // dispensers are collected.
                Volume = ForceVolumeToClosestValidValue(Volume);
                IList<uint> dispensers = Dispensers.Where(dispenser => dispenser.IsSelected).Select(dispenser => dispenser.Dispenser).ToList();
                if (dispensers.Any())
                {
                    IsPrimingOrEmptying = true;
                    // Every selected dispenser gets the same volume: with dispensers 1 and 3
                    // selected and volume 100, the map is {1:100, 3:100}.
                    var values = dispensers.ToDictionary(i => i, i => Volume);
                    IInstrumentProcedure instrumentProcedure;
                    // Prime or empty is decided by comparing Header with the prime header text,
                    // which the constructor set from the prime flag.
                    if (Header == SessionModuleResources.PrimeEmptyHeaderPrime)
                    {
                        instrumentProcedure = new PrimeProcedure(values, SpeedSelection);
                    }
                    else
                    {
                        instrumentProcedure = new EmptyProcedure(values, SpeedSelection);
                    }
                    // The running flag is not cleared here; the facade's procedure events reset
                    // it.
                    await _facade.ExecuteInstrumentProcedure(_instrument.SerialNumber, instrumentProcedure);
                }
            }
        }
    }

}
