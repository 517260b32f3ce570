namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;

    /// <summary>
    /// ViewModel for <see cref="WellLoopStep"/> steps.
    /// </summary>
    public class ExecutionBlockViewModel : ProtocolStepViewModel<WellLoopStep>
    {
        /// <summary>
        /// Cached block interval
        /// </summary>
        private TimeSpan _cachedBlockInterval;
        /// <summary>
        /// These are the limits reported by the protocol rules. They stay at 0 until the rules are
        /// set.
        /// </summary>
        private int _wellCountMin;
        private int _wellCountMax;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionBlockViewModel"/> class.
        /// </summary>
        public ExecutionBlockViewModel() : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionBlockViewModel"/> class.
        /// </summary>
        /// <param name="step">The wrapped ExecutionBlock model.</param>
        /// <param name="viewId">The unique identity of the view.</param>
        public ExecutionBlockViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            this.ValidationManager.PropertyMapper.AddPropertyMapping("BlockInterval", "BlockInterval");
            this.ValidationManager.PropertyMapper.AddPropertyMapping("WellCount", "WellCount");
            // The well count limits come from the protocol rules, so they are refreshed each time
            // the rules are set.
            this.ProtocolRulesSet += this.ExecutionBlockViewModel_ProtocolRulesSet;
        }

        /// <summary>
        /// Gets or sets a value indicating whether TimeInterval is set by user. If not, block will execute as fast as possible.
        /// </summary>
        public bool IsBlockIntervalSet
        {
            get
            {
                return this.ModelOrDummy.BlockInterval.HasValue;
            }

            set
            {
                // Turning the interval on restores the last interval that was set. Turning it off
                // stores null, which the model treats as "as fast as possible".
                this._cachedBlockInterval = this.BlockInterval;
                this.ModelOrDummy.BlockInterval = value ? this._cachedBlockInterval : (TimeSpan?)null;
                this.OnBlockIntervalChanged();
            }
        }

        /// <summary>
        /// Gets or sets the TimeInterval between each execution of the block.
        /// </summary>
        public TimeSpan BlockInterval
        {
            get
            {
                if (!this.ModelOrDummy.BlockInterval.HasValue)
                {
                    // While no interval is set, the cached value is shown, so the input keeps its
                    // last value for when the user turns it back on.
                    return this._cachedBlockInterval;
                }

                return this.ModelOrDummy.BlockInterval.Value;
            }

            set
            {
                this.ModelOrDummy.BlockInterval = value;
                this.OnBlockIntervalChanged();
            }
        }

        /// <summary>
        /// Gets or sets the number of wells to be measured in a kinetic loop.
        /// </summary>
        public short WellCount
        {
            get
            {
                // A model without a well count is shown as 0.
                return this.ModelOrDummy.WellCount.HasValue ? this.ModelOrDummy.WellCount.Value : (short)0;
            }

            set
            {
                this.ModelOrDummy.WellCount = value;
                this.OnWellChanged();
            }
        }

        /// <summary>
        /// Gets or sets the minimum well count as allowed by the device.
        /// </summary>
        public int WellCountMin
        {
            get
            {
                return this._wellCountMin;
            }

            set
            {
                this._wellCountMin = value;
                this.OnPropertyChanged(nameof(this.WellCountMin));
            }
        }

        /// <summary>
        /// Gets or sets the maximum well count as allowed by the device.
        /// </summary>
        public int WellCountMax
        {
            get
            {
                return this._wellCountMax;
            }

            set
            {
                this._wellCountMax = value;
                this.OnPropertyChanged(nameof(this.WellCountMax));
            }
        }

        /// <summary>
        /// Updates the plate template of the model.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">True if the plates are changin in the new plate template.</param>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);
            // The limits are refreshed before the model change is reported, so validation sees the
            // current range.
            this.UpdateWellCountLimits();
            this.OnModelChanged();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.ProtocolRulesSet -= this.ExecutionBlockViewModel_ProtocolRulesSet;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when well changed.
        /// </summary>
        private void OnWellChanged()
        {
            this.OnPropertyChanged(() => this.WellCount);
            this.OnModelChanged();
        }

        /// <summary>
        /// Handles the BlockTimeInterval change.
        /// </summary>
        private void OnBlockIntervalChanged()
        {
            if (this.ModelOrDummy.BlockInterval.HasValue)
            {
                // Only real values are cached, so clearing the interval never erases the value
                // that will be restored.
                this._cachedBlockInterval = this.ModelOrDummy.BlockInterval.Value;
            }

            this.OnPropertyChanged(() => this.BlockInterval);
            // Both properties depend on the same nullable model value, so both are raised
            // together.
            this.OnPropertyChanged(() => this.IsBlockIntervalSet);
            this.OnModelChanged();
        }

        /// <summary>
        /// Updates the well count limits.
        /// </summary>
        private void UpdateWellCountLimits()
        {
            if (this.ProtocolRules == null)
            {
                return;
            }

            this.ProtocolRules.GetWellCountLimits(out int minWell, out int maxWell);
            this.WellCountMin = minWell;
            this.WellCountMax = maxWell;
        }

        /// <summary>
        /// Set the Control properties once protocol rules have been set.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Empty EventArgs.</param>
        private void ExecutionBlockViewModel_ProtocolRulesSet(object sender, EventArgs e)
        {
            this.UpdateWellCountLimits();
        }
    }
}
