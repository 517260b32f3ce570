namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;

    /// <summary>
    /// Photometric ViewModel
    /// </summary>
    public class PhotometricMeasurementViewModel : MeasurementStepViewModel<PhotometricFilterMeasurementStep>
    {
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotometricMeasurementViewModel"/> class.
        /// </summary>
        public PhotometricMeasurementViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotometricMeasurementViewModel"/> class.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="viewId">Id of active view.</param>
        public PhotometricMeasurementViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The list starts empty and is never null, so SelectedFilterItem reads null until the
            // rules supply filters.
            AvailableFilterItems = new List<PhotometricFilter>();
            ProtocolRulesSet += PhotometricMeasurementViewModel_ProtocolRulesSet;
            // Validation errors on the model's Filters collection are shown on the filter
            // selector.
            ValidationManager.PropertyMapper.AddPropertyMapping("SelectedFilterItem", "Filters");
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the measurement mode.
        /// </summary>
        public IMeasurementModeViewModel MeasurementMode
        {
            get
            {
                return GetControlViewModel<IMeasurementModeViewModel>();
            }
        }

        /// <summary>
        /// Gets or sets the available filter list.
        /// </summary>
        public List<PhotometricFilter> AvailableFilterItems
        {
            get
            {
                return Get<List<PhotometricFilter>>();
            }

            private set
            {
                Set(value);
                // The selection is matched against the list, so replacing the list can change what
                // SelectedFilterItem returns.
                OnPropertyChanged(() => SelectedFilterItem);
            }
        }

        /// <summary>
        /// Gets or sets the selected filter.
        /// </summary>
        public PhotometricFilter SelectedFilterItem
        {
            get
            {
                // Only the first model filter is considered. The step holds at most one filter
                // through this setter.
                var currentFilter = ModelOrDummy.Filters.FirstOrDefault();
                var index = FindFilterIndex(currentFilter);
                if (index >= 0)
                {
                    // This returns the list instance, not the model's filter, so the view's
                    // selected item matches an entry in its items source by reference.
                    return AvailableFilterItems[index];
                }

                return null;
            }

            set
            {
                // Null clears the filters to an empty list and never stores null.
                ModelOrDummy.Filters = (value == null) ? new List<PhotometricFilter>() : new List<PhotometricFilter> { value };

                // SessionExecutor may be null. When it is set, the dirty state is refreshed before
                // the change is raised.
                if (SessionExecutor != null)
                {
                    SessionExecutor.UpdateIsDirty();
                }

                OnPropertyChanged("SelectedFilterItem");
                OnModelChanged();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called after the model has been updated.
        /// </summary>
        protected override void OnModelSet()
        {
            base.OnModelSet();
            // A new model needs the list rebuilt so its stored filter can be matched again.
            UpdateAvailableFilters();
        }

        /// <summary>
        /// Cleans up used resources.
        /// </summary>
        /// <param name="disposing">Flag indicating whether the method is called from Dispose or from finalizer</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Remove event handlers
                    ProtocolRulesSet -= PhotometricMeasurementViewModel_ProtocolRulesSet;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates available filters from instrument configuration.
        /// </summary>
        private void UpdateAvailableFilters()
        {
            if (ProtocolRules == null)
            {
                // With no rules the previous list is kept. It is empty until the first rules
                // arrive.
                return;
            }

            var filters =
                ProtocolRules.CurrentSession.Instrument.GetFilters(InstrumentModuleType.ReadHead,
                                                                   FilterContainerType.Filter);

            // Fresh Ids are made on every rebuild, so matching uses position and wavelength, never
            // Id. The list is ordered by filter position.
            AvailableFilterItems = filters.Select(
                x => new PhotometricFilter
                         {
                             Id = Guid.NewGuid(),
                             FilterPosition = x.Position,
                             Wavelength = x.Wavelength,
                             Name = x.Name
                         }).OrderBy(x => x.FilterPosition).ToList();
        }

        /// <summary>
        /// Finds the index of the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>Index of the filter with matching tag and wavelength. -1 if filter was <c>null</c>.</returns>
        private int FindFilterIndex(PhotometricFilter filter)
        {
            if (filter == null)
            {
                return -1;
            }

            // Returns -1 when no filter in the current list has the same position and wavelength.
            return
                AvailableFilterItems.FindIndex(
                    x => x.FilterPosition == filter.FilterPosition && x.Wavelength == filter.Wavelength);
        }

        /// <summary>
        /// Reacts on changes in the protocol rules, by updating the available filters.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void PhotometricMeasurementViewModel_ProtocolRulesSet(object sender, System.EventArgs e)
        {
            UpdateAvailableFilters();
        }
        #endregion
    }
}
