namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;

    /// <summary>
    /// Dispense view model. Responsible for handling and displaying dispense settings.
    /// </summary>
    public class DispenseViewModel : ProtocolStepViewModel<DispenseStep>
    {
        /// <summary>
        /// The prime tip enabled limit volume in microliters.
        /// </summary>
        private const int PRIME_TIP_ENABLED_LIMIT_VOLUME_MICROLITER = 20;

        /// <summary>
        /// The product identifier of the MultifloH3 instrument.
        /// </summary>
        private const int MULTIFLO_H3_PRODUCT_ID = 3020;

        /// <summary>
        /// The product identifier of the AlphaV20S instrument.
        /// </summary>
        private const int ALPHA_V20S_PRODUCT_ID = 374;

        /// <summary>
        /// The product identifier of the AlphaV20P instrument.
        /// </summary>
        private const int ALPHA_V20P_PRODUCT_ID = 392;

        /// <summary>
        /// Initializes a new instance of the <see cref="DispenseViewModel"/> class.
        /// </summary>
        public DispenseViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DispenseViewModel"/> class.
        /// </summary>
        /// <param name="step">Dispense step belonging to this view model.</param>
        /// <param name="viewId">Unique identifier of the view.</param>
        public DispenseViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // Device-specific limits and options depend on the protocol rules, so they are
            // recomputed whenever new rules arrive; the handler is removed again in Dispose.
            this.ProtocolRulesSet += this.DispenseViewModel_ProtocolRulesSet;

            // Each mapping links a model property name to the view model property that shows its
            // validation errors. Here "DispensingSpeedType" is mapped to the model's
            // "SelectedSpeed".
            this.ValidationManager.PropertyMapper.AddPropertyMapping("Volume", "Volume");
            this.ValidationManager.PropertyMapper.AddPropertyMapping("DispensingSpeedType", "SelectedSpeed");
            this.ValidationManager.PropertyMapper.AddPropertyMapping("MeasurementIteration", "MeasurementIteration");
            this.ValidationManager.PropertyMapper.AddPropertyMapping("Position", "Position");
            this.ValidationManager.PropertyMapper.AddPropertyMapping("Dispenser", "Dispenser");
            this.ValidationManager.PropertyMapper.AddPropertyMapping("PrimeTip", "PrimeTip");
            this.ValidationManager.PropertyMapper.AddPropertyMapping("Reading", "Reading");
        }

        /// <summary>
        /// Gets the collection of selectable dispensers for the instrument.
        /// </summary>
        public IEnumerable<int> AvailableDispensers =>
                this.ProtocolRules?.InstrumentCapability.GetDispensers().OrderBy(i => i);

        /// <summary>
        /// Gets or sets the dispense volume in microlitres.
        /// </summary>
        public int Volume
        {
            get
            {
                return this.ModelOrDummy.Volume;
            }

            [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "The code in the setter is simple")]
            set
            {
                // The model is written first, so the prime tip rule below and the change
                // notifications all see the new volume.
                this.ModelOrDummy.Volume = value;
                // Only the MultifloH3 instrument ties prime tip to volume. Without rules, or on
                // other instruments, prime tip is left untouched.
                if (this.ProtocolRules != null && this.ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId
                    == MULTIFLO_H3_PRODUCT_ID)
                {
                    // At 20 µL or more, prime tip is forced off and locked. For example, 25 µL
                    // clears PrimeTip, while 19 µL keeps it and unlocks the option.
                    if (value >= PRIME_TIP_ENABLED_LIMIT_VOLUME_MICROLITER)
                    {
                        // PrimeTip is cleared before it is disabled, so the model never keeps
                        // prime tip set while the option is locked.
                        this.PrimeTip = false;
                        this.IsPrimeTipEnabled = false;
                    }
                    else
                    {
                        this.IsPrimeTipEnabled = true;
                    }
                }

                this.OnPropertyChanged(nameof(this.Volume));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Gets or sets the value indicating a type of the selected speed.
        /// </summary>
        public DispensingSpeedSelection DispensingSpeedType
        {
            get
            {
                return this.ModelOrDummy.SelectedSpeed;
            }

            set
            {
                this.ModelOrDummy.SelectedSpeed = value;
                this.OnPropertyChanged(nameof(this.DispensingSpeedType));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Gets or sets the iteration in which this Dispense step is executed (for MultifloHT).
        /// </summary>
        public int MeasurementIteration
        {
            get
            {
                return this.ModelOrDummy.MeasurementIteration;
            }

            set
            {
                this.ModelOrDummy.MeasurementIteration = value;
                this.OnPropertyChanged(nameof(this.MeasurementIteration));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the measurement iteration value can be changed (e.g., hide the input field).
        /// </summary>
        public bool IsMeasurementIterationSelectable
        {
            get
            {
                return this.ModelOrDummy.IsInsideKineticLoop();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the measurement iteration value can be changed (e.g., hide the input field).
        /// </summary>
        public bool IsMeasurementIterationEditable { get => this.Get<bool>(); private set => this.Set(value); }

        /// <summary>
        /// Gets or sets the dispenser used by the step.
        /// </summary>
        public DispenserTipPosition Position
        {
            get
            {
                return this.ModelOrDummy.Position;
            }

            set
            {
                this.ModelOrDummy.Position = value;
                this.OnPropertyChanged(nameof(this.Position));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Gets or sets the name of F1 position as customized.
        /// </summary>
        public string PositionF1Name
        {
            get
            {
                return this.Get<string>();
            }

            set
            {
                this.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the name of L1 position as customized.
        /// </summary>
        public string PositionL1Name
        {
            get
            {
                return this.Get<string>();
            }

            set
            {
                this.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the name of L2 position as customized.
        /// </summary>
        public string PositionL2Name
        {
            get
            {
                return this.Get<string>();
            }

            set
            {
                this.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the dispensers used by the step.
        /// </summary>
        public int Dispenser
        {
            get
            {
                return this.ModelOrDummy.Dispenser;
            }

            set
            {
                this.ModelOrDummy.Dispenser = value;
                // Volume limits and the allowed tip positions depend on the dispenser, so they are
                // refreshed before listeners are notified of the change.
                this.UpdateDeviceSpecificData();
                this.OnPropertyChanged(nameof(this.Dispenser));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Gets or sets the drop volume is returned to the reservoir for MultifloHT.
        /// </summary>
        public bool PrimeTip
        {
            get
            {
                return this.ModelOrDummy.PrimeTip;
            }

            set
            {
                this.ModelOrDummy.PrimeTip = value;
                this.OnPropertyChanged(nameof(this.PrimeTip));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Gets or sets the total reading count.
        /// </summary>
        public int Reading
        {
            get
            {
                return this.ModelOrDummy.Reading;
            }

            set
            {
                this.ModelOrDummy.Reading = value;
                this.OnPropertyChanged(nameof(this.Reading));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the 3-way position switch can be changed (e.g., disable radio buttons).
        /// </summary>
        public bool IsPositionSelectable => true;

        /// <summary>
        /// Gets the step duration view model.
        /// </summary>
        public IStepDurationViewModel StepDuration => this.GetControlViewModel<IStepDurationViewModel>();

        /// <summary>
        /// Gets a value indicating whether F1 L1 Enabled.
        /// </summary>
        public bool IsF1L1Enabled { get => this.Get<bool>(); private set { bool hasBeenDisabled = !value && (this.Position == DispenserTipPosition.F1 || this.Position == DispenserTipPosition.L1); this.Set(value); if (hasBeenDisabled) { this.Position = DispenserTipPosition.L2; } this.OnPropertyChanged(nameof(this.IsF1L1Enabled)); } }

        /// <summary>
        /// Gets a value indicating whether L2 Enabled.
        /// </summary>
        public bool IsL2Enabled { get => this.Get<bool>(); private set { var wasDisabled = !value && this.Position == DispenserTipPosition.L2; this.Set(value); if (wasDisabled) { this.Position = DispenserTipPosition.F1; } this.OnPropertyChanged(nameof(this.IsL2Enabled)); } }

        /// <summary>
        /// Gets or sets a value indicating whether platemap position L2 can be selected.
        /// </summary>
        public bool IsPositionL2Selectable { get => this.Get<bool>(); set => this.Set(value); }

        /// <summary>
        /// Gets or sets a value indicating whether the prime tip option is enabled.
        /// </summary>
        public bool IsPrimeTipEnabled { get => this.Get<bool>(); set => this.Set(value); }

        /// <summary>
        /// Gets or sets a value indicating whether the prime tip setting is visible.
        /// </summary>
        public bool IsPrimeTipVisible { get => this.Get<bool>(); set => this.Set(value); }

        /// <summary>
        /// Gets or sets the minimum dispense volume in microlitres for the current dispenser.
        /// </summary>
        public int MinVolume { get => this.Get<int>(); set => this.Set(value); }

        /// <summary>
        /// Gets or sets the maximum dispense volume in microlitres for the current dispenser.
        /// </summary>
        public int MaxVolume { get => this.Get<int>(); set => this.Set(value); }

        /// <summary>
        /// Gets or sets the bottom right dispenser position.
        /// </summary>
        public int BottomRightDispenserPosition { get => this.Get<int>(); set => this.Set(value); }

        /// <inheritdoc/>
        public override void NodeMoved()
        {
            base.NodeMoved();
            if (!this.IsMeasurementIterationSelectable)
            {
                // Outside a kinetic loop the iteration cannot be chosen, so it falls back to the
                // first iteration. This keeps a value chosen inside a loop from staying on the
                // step after it is moved out.
                this.MeasurementIteration = 1;
            }

            // Whether the step is inside a kinetic loop may change with every move, so the binding
            // is refreshed even when the iteration is kept.
            this.OnPropertyChanged(() => this.IsMeasurementIterationSelectable);
        }

        /// <summary>
        /// Updates the plate template of the model.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">True if the plates have changed in the new plate template.</param>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);
            // A plate template change can change what the instrument offers, so limits and
            // positions are recomputed.
            this.UpdateDeviceSpecificData();
        }

        /// <inheritdoc/>
        protected override void OnModelSet()
        {
            base.OnModelSet();
            // The prime tip rule runs against the newly set model's volume before the device data
            // is refreshed.
            this.UpdateAutoPrime();
            this.UpdateDeviceSpecificData();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The guard keeps a second Dispose call from unsubscribing twice. The base Dispose is
            // still always called.
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.ProtocolRulesSet -= this.DispenseViewModel_ProtocolRulesSet;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Invokes UpdateAutoPrime function.
        /// </summary>
        private void UpdateAutoPrime()
        {
            if (this.ProtocolRules != null && this.ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId == MULTIFLO_H3_PRODUCT_ID)
            {
                if (this.ModelOrDummy.Volume >= PRIME_TIP_ENABLED_LIMIT_VOLUME_MICROLITER)
                {
                    // This is the same 20 µL rule as in the Volume setter, applied to a model that
                    // is loaded rather than edited.
                    this.PrimeTip = false;
                    this.OnPropertyChanged(() => this.PrimeTip);
                    this.OnModelChanged();
                    this.IsPrimeTipEnabled = false;

                }
                else
                {
                    this.IsPrimeTipEnabled = true;
                }

                // IsPrimeTipEnabled is raised explicitly here, on top of any notification from its
                // own setter.
                this.OnPropertyChanged(() => this.IsPrimeTipEnabled);
            }
        }

        /// <summary>
        /// Invokes UpdateDeviceSpecificData function.
        /// </summary>
        private void UpdateDeviceSpecificData()
        {
            if (this.ProtocolRules == null)
            {
                return;
            }

            // A dispenser value of 0 means none is selected yet, so there is nothing to look up
            // limits for.
            if (this.Dispenser == 0)
            {
                return;
            }

            // update minimum and maximum values, which may differ between dispensers
            this.ProtocolRules.GetDispenseVolumeLimits((uint)this.Dispenser, out uint minValue, out uint maxValue);
            // The limits arrive unsigned and are cast to int for binding. This assumes they fit
            // within int's range.
            this.MinVolume = (int)minValue;
            this.MaxVolume = (int)maxValue;

            if (this.ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId 
                    == ALPHA_V20S_PRODUCT_ID
                || this.ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId
                    == ALPHA_V20P_PRODUCT_ID)
            {
                // The AlphaV20S and AlphaV20P have a fixed measurement iteration and always offer
                // prime tip.
                this.IsMeasurementIterationEditable = false;
                this.BottomRightDispenserPosition = 1;
                this.IsPrimeTipVisible = true;
                this.IsPrimeTipEnabled = true;
            }
            else if (this.ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId
                    == MULTIFLO_H3_PRODUCT_ID)
            {
                this.IsMeasurementIterationEditable = true;
                // Only the MultifloH3 uses 0 for the bottom right dispenser position. Its prime
                // tip enabled state is left to the volume rule.
                this.BottomRightDispenserPosition = 0;
                this.IsPrimeTipVisible = true;
            }
            else
            {
                this.IsMeasurementIterationEditable = true;
                this.BottomRightDispenserPosition = 1;
                this.IsPrimeTipVisible = false;
                // Instruments without a prime tip option must not keep the flag set on the model.
                this.PrimeTip = false;
            }

            // The order matters: the labels come first, then the position enabling, which may move
            // Position, then the notifications.
            this.UpdateAvailablePositions();
            this.UpdatePositionDisabling();
            this.NotifyInstrumentRelatedProperties();
        }

        /// <summary>
        /// Updates the available positions for the selected dispenser.
        /// </summary>
        private void UpdateAvailablePositions()
        {
            // If the instrument gives no labels, the previous names and L2 selectability are kept.
            if (this.ProtocolRules == null ||
                !this.ProtocolRules.InstrumentCapability.GetDispenserPositionLabels(out string f1Name, out string l1Name, out string l2Name))
            {
                return;
            }

            this.PositionF1Name = f1Name;
            this.PositionL1Name = l1Name;
            this.PositionL2Name = l2Name;

            // If nothing specified on Position 2 (no L2) then disable selectability
            // The platemap in the dispense experience will now see the line as 1 even though Alpha line
            // supports 2
            this.IsPositionL2Selectable = !string.IsNullOrEmpty(l2Name);
        }

        /// <summary>
        /// Notifies the instrument related properties.
        /// </summary>
        private void NotifyInstrumentRelatedProperties()
        {
            this.OnPropertyChanged(() => this.AvailableDispensers);
            this.OnPropertyChanged(() => this.IsPrimeTipVisible);
        }

        /// <summary>
        /// Updates the disabled L1 or L2 dependent of which is not used.
        /// </summary>
        private void UpdatePositionDisabling()
        {
            if (this.ProtocolRules == null)
            {
                return;
            }

            if (this.Dispenser == 0)
            {
                return;
            }

            var availablePositions = this.ProtocolRules.InstrumentCapability.GetAvailableDispenserPositions(this.Dispenser);
            // F1 and L1 are enabled together, and only when both are available. If they get
            // disabled while selected, the IsF1L1Enabled setter moves Position to L2.
            this.IsF1L1Enabled = availablePositions.Any(x => x == DispenserTipPosition.F1) && availablePositions.Any(x => x == DispenserTipPosition.L1);
            // If L2 gets disabled while it is selected, the IsL2Enabled setter moves Position to
            // F1.
            this.IsL2Enabled = availablePositions.Any(x => x == DispenserTipPosition.L2);
        }

        /// <summary>
        /// Protocol rules set event handler.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">The Event Args.</param>
        private void DispenseViewModel_ProtocolRulesSet(object sender, EventArgs e)
        {
            this.UpdateDeviceSpecificData();
        }
    }
}
