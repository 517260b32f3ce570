using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.General;
using Brimerel.MIP.UI.SessionModule.Layout;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>
    /// Base view model for one plate well. The sample shown is always the sample of the well's
    /// replicate, and it is re-read whenever the well or replicate changes.
    /// </summary>
    public abstract class WellViewModel : SelectableItemViewModelBase, IKeyedSampleContainerSelectableItem
    {
        /// <summary>
        /// Well sample.
        /// </summary>
        protected Sample _sample;

        /// <summary>
        /// Selectable container.
        /// </summary>
        protected ISelectable _selectable;

        /// <summary>
        /// Well.
        /// </summary>
        private Well _well;

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">Well container selectable.</param>
        /// <param name="well">Well.</param>
        /// <param name="index">Well index in the container collection.</param>
        /// <param name="viewId">View id.</param>
        public WellViewModel(ISelectable container, Well well, int index, Guid viewId)
            : base(container, well.WellLocationY, well.WellLocationX, index, viewId)
        {
            if (well == null)
            {
                throw new ArgumentNullException("well");
            }

            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _selectable = container;
            _well = well;
            UpdateSample();
            // The settings singleton outlives every well. A weak handler keeps it from holding
            // this view model alive, so no matching unsubscribe is needed in Dispose.
            WeakEventManager<ApplicationSettingsSingleton, EventArgs>.AddHandler(
                ApplicationSettingsSingleton.Instance, "SettingsChangedEvent", ApplicationSettingsSingletonOnSettingsChangedEvent);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">Well container selectable.</param>
        /// <param name="well">Well.</param>
        /// <param name="index">Well index in the container collection.</param>
        /// <param name="row">Row.</param>
        /// <param name="column">Column.</param>
        /// <param name="viewId">View id.</param>
        public WellViewModel(ISelectable container, Well well, int index, int row, int column, Guid viewId)
            : base(container, row, column, index, viewId)
        {
            if (well == null)
            {
                throw new ArgumentNullException("well");
            }

            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _selectable = container;
            _well = well;
            UpdateSample();
            WeakEventManager<ApplicationSettingsSingleton, EventArgs>.AddHandler(
                ApplicationSettingsSingleton.Instance, "SettingsChangedEvent", ApplicationSettingsSingletonOnSettingsChangedEvent);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">Well container selectable.</param>
        /// <param name="row">Row.</param>
        /// <param name="column">Column.</param>
        /// <param name="index">Well index in the container collection.</param>
        /// <param name="viewId">View id.</param>
        public WellViewModel(ISelectableGrid container, int row, int column, int index, Guid viewId)
            : base(container, row, column, index, viewId)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            // This overload builds an empty grid cell with no well, so HasData, HasContent and
            // HasSample all start false.
            _selectable = container;
            _well = null;
            UpdateSample();
            WeakEventManager<ApplicationSettingsSingleton, EventArgs>.AddHandler(
                ApplicationSettingsSingleton.Instance, "SettingsChangedEvent", ApplicationSettingsSingletonOnSettingsChangedEvent);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Well.
        /// </summary>
        public Well Well
        {
            get
            {
                return _well;
            }
        }

        /// <summary>
        /// Color associated with the well sample.
        /// </summary>
        public Color SampleColor
        {
            get { return GetSampleColor(_sample); }
        }

        /// <summary>
        /// Name for the well sample.
        /// </summary>
        public string Name
        {
            get
            {
                if (_sample != null)
                {
                    return _sample.Name;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Application settings.
        /// </summary>
        public Platform.Domain.ApplicationSettings ApplicationSettings
        {
            get { return ApplicationSettingsSingleton.Instance.ApplicationSettings; }
        }

        /// <summary>
        /// Sample groups.
        /// </summary>
        public string SampleGroups
        {
            get
            {
                if (_sample != null)
                {
                    var sampleGroups = _sample.SampleGroups.Select(g => g.Name).ToArray();

                    return string.Join(", ", sampleGroups);
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Concentration only applies to standards. Any other type, or no sample, returns false,
        /// and Concentration then returns zero.
        /// </summary>
        public bool ConcentrationVisible
        {
            get
            {
                return _sample != null && _sample.SampleType == Platform.Domain.SampleType.Standard;
            }
        }

        public decimal Concentration
        {
            get
            {
                if ( _sample != null && _sample.SampleType == Platform.Domain.SampleType.Standard )
                {
                    return _sample.Concentration;
                }

                return decimal.Zero;
            }
        }

        /// <summary>
        /// Dilution only applies to unknowns. Any other type, or no sample, returns false, and
        /// Dilution then returns zero.
        /// </summary>
        public bool DilutionVisible
        {
            get
            {
                return _sample != null && _sample.SampleType == Platform.Domain.SampleType.Unknown;
            }
        }

        public decimal Dilution
        {
            get
            {
                if ( _sample != null && _sample.SampleType == Platform.Domain.SampleType.Unknown )
                {
                    return _sample.Dilution;
                }

                return decimal.Zero;
            }
        }

        public string Unit
        {
            get
            {
                if ( _sample == null )
                {
                    return string.Empty;
                }

                return _sample.Unit;
            }
        }

        /// <summary>
        /// Returns true if well has content.
        /// </summary>
        public bool HasContent
        {
            get
            {
                // A well with no replicate counts as empty even when it has a Well object. HasData
                // is true for such a well, but this is false.
                return _well != null && _well.Replicate != null;
            }
        }

        /// <summary>
        /// Returns true if well does not have content.
        /// </summary>
        public bool NoContent
        {
            get
            {
                // Always the negation of HasContent. It is kept as a separate property so bindings
                // need no inverting converter.
                return _well == null || _well.Replicate == null;
            }
        }

        /// <summary>
        /// Overridden by the concrete implementation to determine the right border visibility.
        /// </summary>
        public override bool RightBorderVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Overridden by the concrete implementation to determine the left border visibility.
        /// </summary>
        public override bool LeftBorderVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Overridden by the concrete implementation to determine the top border visibility.
        /// </summary>
        public override bool TopBorderVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Overridden by the concrete implementation to determine the bottom border visibility.
        /// </summary>
        public override bool BottomBorderVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Overridden by the concrete implementation to determine the replicate right border visibility.
        /// </summary>
        public virtual bool RightReplicateBorderVisible
        {
            get
            {
                // Only wells with a sample draw replicate borders. Empty wells never do.
                if (!IsReplicate)
                {
                    return false;
                }

                // Neighbour lookup is by grid position. A cell outside the grid, or an item that
                // is not a WellViewModel, yields null, and the border is drawn.
                var well = GetWell(Column + 1, Row);

                // && binds tighter than ||. The border is hidden only when the neighbour exists
                // and shares this well's replicate group. That means the same sample, or either
                // side of a specific-blank link. The methods run on the neighbour, with this well
                // as the argument.
                return well == null
                       || !well.HasSpesificBlank(Well)
                       && !well.HasSameSample(Well)
                       && !well.HasSampleForSpesificBlank(Well);
            }
        }

        /// <summary>
        /// Overridden by the concrete implementation to determine the replicate left border visibility.
        /// </summary>
        public virtual bool LeftReplicateBorderVisible
        {
            get
            {
                if (!IsReplicate)
                {
                    return false;
                }

                var well = GetWell(Column - 1, Row);

                return well == null
                       || !well.HasSpesificBlank(Well)
                       && !well.HasSameSample(Well)
                       && !well.HasSampleForSpesificBlank(Well);
            }
        }

        /// <summary>
        /// Overridden by the concrete implementation to determine the replicate top border visibility.
        /// </summary>
        public virtual bool TopReplicateBorderVisible
        {
            get
            {
                if (!IsReplicate)
                {
                    return false;
                }

                var well = GetWell(Column, Row - 1);

                return well == null
                       || !well.HasSpesificBlank(Well)
                       && !well.HasSameSample(Well)
                       && !well.HasSampleForSpesificBlank(Well);
            }
        }

        /// <summary>
        /// Overridden by the concrete implementation to determine the replicate bottom border visibility.
        /// </summary>
        public virtual bool BottomReplicateBorderVisible
        {
            get
            {
                if (!IsReplicate)
                {
                    return false;
                }

                var well = GetWell(Column, Row + 1);

                return well == null
                       || !well.HasSpesificBlank(Well)
                       && !well.HasSameSample(Well)
                       && !well.HasSampleForSpesificBlank(Well);
            }
        }

        /// <summary>
        /// Flag indicating that item contains some data.
        /// </summary>
        public override bool HasData
        {
            // True whenever a Well object is attached, even with no replicate. Compare HasContent.
            get { return Well != null; }
        }

        /// <summary>
        /// Flag indicating that item has sample.
        /// </summary>
        public bool HasSample
        {
            get { return Sample != null; }
        }

        #endregion

        #region IKeyedSampleContainerSelectableItem Members

        /// <summary>
        /// Sample.
        /// </summary>
        public Sample Sample
        {
            get
            {
                return _sample;
            }
        }

        /// <summary>
        /// Sample item.
        /// </summary>
        public virtual string ItemKey
        {
            get
            {
                // Cells without a well have an empty key. Wells without a sample are keyed by
                // coordinates alone.
                if (!HasData)
                {
                    return string.Empty;
                }

                if (!HasSample)
                {
                    return Coordinates;
                }

                // For example, coordinates "A1" with sample "S1" give the key "A1: S1".
                return GetKey(Coordinates, Sample.Name);
            }
        }

        /// <summary>
        /// Sample item name.
        /// </summary>
        public virtual string ItemName
        {
            get
            {
                return ItemKey;
            }
        }

        /// <summary>
        /// Flag indicating that item can be displayed.
        /// </summary>
        public virtual bool ShowCoordinates
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Private Properies

        /// <summary>
        /// A well is a replicate as soon as it has a sample.
        /// </summary>
        private bool IsReplicate
        {
            get
            {
                return _sample != null;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the color associated with the well sample.
        /// </summary>
        /// <param name="sample">Sample.</param>
        /// <returns>Sample color.</returns>
        public static Color GetSampleColor(Sample sample)
        {
            // No sample gives the neutral WhiteSmoke.
            Color sampleColor = Color.WhiteSmoke;

            if (sample != null)
            {
                sampleColor = GetSampleColor(sample.SampleType);
            }

            return sampleColor;
        }

        /// <summary>
        /// Gets the color associated with the well sample.
        /// </summary>
        /// <param name="sampleType">Sample type.</param>
        /// <returns>Sample color.</returns>
        public static Color GetSampleColor(Platform.Domain.SampleType sampleType)
        {
            Color sampleColor = Color.WhiteSmoke;
            // Each colour below is an #AARRGGBB string parsed by the Color converter. Every case
            // must stay valid for that format, or ConvertFromString throws.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Color));
            string blank;
            string standard;
            string control;
            string unknown;

            // Theme names are matched exactly. Any unlisted theme falls back to the default
            // palette.
            switch (ThemeObject.DefaultInstance.Theme)
            {
                case "DXStyle":
                    blank = "#FFE6E7E8";
                    standard = "#FFA7A9AC";
                    control = "#FFECE71D";
                    unknown = "#FF04ACD8";
                    break;
                case "Ye Olde SkanIt":
                    blank = "#FFF0FFFF";
                    standard = "#FF98FB98";
                    control = "#FFFFD700";
                    unknown = "#FF87CEFA";
                    break;
                case "Office2010Blue":
                    blank = "#FFDBE6E5";
                    standard = "#FFB2EADA";
                    control = "#FFE8C018";
                    unknown = "#FF6EC0D6";
                    break;
                case "Office2013":
                    blank = "#FFD6E6E5";
                    standard = "#FF97F2DA";
                    control = "#FFFF9D00";
                    unknown = "#FF0091EA";
                    break;
                case "Seven":
                    blank = "#FFD0EDF8";
                    standard = "#FFB4D8C8";
                    control = "#FFEA9A44";
                    unknown = "#FF82A0AD";
                    break;
                default:
                    blank = "#FFE7F4F5";
                    standard = "#FF66BFA6";
                    control = "#FFFBEE33";
                    unknown = "#FF5685C4";
                    break;
            }

            // A sample type not listed here keeps WhiteSmoke.
            switch (sampleType)
            {
                case Platform.Domain.SampleType.Blank:
                    sampleColor = (Color) converter.ConvertFromString(blank);
                    break;

                case Platform.Domain.SampleType.Standard:
                    sampleColor = (Color) converter.ConvertFromString(standard);
                    break;

                case Platform.Domain.SampleType.ControlSample:
                    sampleColor = (Color) converter.ConvertFromString(control);
                    break;

                case Platform.Domain.SampleType.Unknown:
                    sampleColor = (Color) converter.ConvertFromString(unknown);
                    break;
            }

            return sampleColor;
        }

        /// <summary>
        /// Gets the key based on the group value and the sample name.
        /// </summary>
        /// <param name="groupValue">Group value.</param>
        /// <param name="sampleName">Sample name.</param>
        /// <returns></returns>
        public static string GetKey(string groupValue, string sampleName)
        {
            // A null or empty sample name leaves just the group value, with no trailing ": ".
            if (!string.IsNullOrEmpty(sampleName))
            {
                return string.Format("{0}: {1}", groupValue, sampleName);
            }

            return groupValue;
        }

        #endregion

        #region Abstract Members

        /// <summary>
        /// Flag indicating wether well view model belongs to microdrop or not.
        /// </summary>
        public abstract bool IsMicroDropWell { get; }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// This uses Name, which is empty without a sample, so such a well yields only its
        /// coordinates.
        /// </summary>
        public virtual string GetKey()
        {
            return GetKey(Coordinates, Name);
        }

        #endregion

        #region Public Overrides

        /// <summary>
        /// Overridden by the concrete implementation.
        /// </summary>
        public override void NotifyNearestChange()
        {
            // A neighbour changed, so this well's replicate borders may flip. Raising the
            // notifications makes the bindings re-query the getters.
            OnPropertyChanged(() => RightReplicateBorderVisible);

            OnPropertyChanged(() => LeftReplicateBorderVisible);

            OnPropertyChanged(() => TopReplicateBorderVisible);

            OnPropertyChanged(() => BottomReplicateBorderVisible);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Updates all the properties that corresponds to the well.
        /// </summary>
        /// <param name="well">Well.</param>
        internal void UpdateWell(Platform.Domain.Well well)
        {
            if (well == null)
            {
                throw new ArgumentNullException("well");
            }

            // Only wells created with a Well can be updated. Grid-only cells cannot gain a well
            // this way.
            if (_well == null)
            {
                throw new InvalidOperationException("Updating well that doesn't exist.");
            }

            // The incoming domain well must be the same well. Its id has to match the current one.
            if (!well.Id.Equals(_well.Id))
            {
                throw new ArgumentException("Invalid well id.", "well");
            }

            // The domain well is mapped into a new model and replaces the old reference. Sample
            // listeners are moved in UpdateSampleAndNotifyChanges.
            _well = ModelMapper.Map<Platform.Domain.Well, Well>(well);

            UpdateSampleAndNotifyChanges();
        }

        /// <summary>
        /// Updates well and sample.
        /// </summary>
        internal void UpdateReplicate()
        {
            UpdateSampleAndNotifyChanges();
        }

        /// <summary>
        /// Notifies sample color property.
        /// </summary>
        internal void NotifySampleColor()
        {
            OnPropertyChanged(() => SampleColor);
        }

        /// <summary>
        /// Return the sample id of this well and if this well is a spesific blank well
        /// it will find the sample id of the belonging sample.
        /// </summary>
        /// <returns></returns>
        internal Guid GetSampleId()
        {
            // Guid.Empty means the well has no sample.
            Guid sampleId = Guid.Empty;

            if(Sample != null)
            {
                if (Sample.IsSpecificBlank)
                {
                    // A specific blank reports the id of the sample it belongs to, so the blank
                    // and its sample resolve to the same id. The cast assumes the container is a
                    // plate-layout well selector.
                    sampleId = ((PlateLayoutWellSelectorViewModelBase)Container).FindSampleIdForSpesificBlank(Sample.Id);
                }
                else
                {
                    sampleId = Sample.Id;
                }
            }

            return sampleId;
        }

        #endregion

        #region Protected Methods And Events

        /// <summary>
        /// Can be overridden by the concrete implementation to execute specific action once well has been updated.
        /// </summary>
        protected virtual void OnWellUpdated()
        {
        }

        /// <summary>
        /// Checks if neighbours contains same sample as the well in question.
        /// </summary>
        /// <param name="neighbour">Neighbouring well.</param>
        /// <returns>Flag indicating wether well contains same sample the neighbouring well.</returns>
        protected bool HasSameSample(Well neighbour)
        {
            return neighbour != null
                   && Well != null
                   && neighbour.Replicate != null
                   && Well.Replicate != null
                   && neighbour.Replicate.Sample != null
                   && Well.Replicate.Sample != null
                   && Well.Replicate.Sample.Id == neighbour.Replicate.Sample.Id;
        }

        /// <summary>
        /// Checksif neighbours spesific blank contains same sample as the well in question.
        /// </summary>
        /// <param name="neighbour">Neighbouring well.</param>
        /// <returns>Flag indicating wether well contains same sample the neighbouring well uses.</returns>
        protected bool HasSpesificBlank(Well neighbour)
        {
            // True when the neighbour's sample names this well's sample as its specific blank.
            return neighbour != null
                   && Well != null
                   && neighbour.Replicate != null
                   && neighbour.Replicate.Sample != null
                   && neighbour.Replicate.Sample.SpecificBlank != null
                   && Well.Replicate != null
                   && Well.Replicate.Sample != null
                   && Well.Replicate.Sample.IsSpecificBlank
                   && neighbour.Replicate.Sample.SpecificBlank.Id == Well.Replicate.Sample.Id;
        }

        /// <summary>
        /// Check if neighbour well contains the spesific blank that the well in question belongs to.
        /// </summary>
        /// <param name="neighbour">The well to be checked.</param>
        /// <returns></returns>
        protected bool HasSampleForSpesificBlank(Well neighbour)
        {
            // True when the neighbour's sample is the specific blank named by this well's sample.
            return neighbour != null
                   && Well != null
                   && neighbour.Replicate != null
                   && neighbour.Replicate.Sample != null
                   && neighbour.Replicate.Sample.IsSpecificBlank
                   && Well.Replicate != null
                   && Well.Replicate.Sample != null
                   && Well.Replicate.Sample.SpecificBlank != null
                   && neighbour.Replicate.Sample.Id == Well.Replicate.Sample.SpecificBlank.Id;
        }

        protected override void OnThemeChanged(string theme)
        {
            base.OnThemeChanged(theme);

            // Sample colours depend on the theme palette, so they must be re-read after a theme
            // switch.
            NotifySampleColor();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_sample != null)
                    {
                        // Detaches from the sample so it cannot keep raising events into a
                        // disposed view model.
                        _sample.PropertyChanged -= SampleOnPropertyChanged;
                    }

                    if (_selectable != null)
                    {
                        _selectable.PropertyChanged -= SampleOnPropertyChanged;
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the four edge-adjacent cells are told. Their shared-border visibility depends on
        /// this well's sample. Diagonal cells are left alone.
        /// </summary>
        protected void NotifyNearestWells()
        {
            var item = _selectable.GetItem(Column + 1, Row);

            if (item != null)
            {
                item.NotifyNearestChange();
            }

            item = _selectable.GetItem(Column - 1, Row);

            if (item != null)
            {
                item.NotifyNearestChange();
            }

            item = _selectable.GetItem(Column, Row - 1);

            if (item != null)
            {
                item.NotifyNearestChange();
            }

            item = _selectable.GetItem(Column, Row + 1);

            if (item != null)
            {
                item.NotifyNearestChange();
            }
        }

        /// <summary>
        /// The order matters. The sample is refreshed first so every notification below, and the
        /// neighbours' re-evaluation, read the new sample.
        /// </summary>
        protected void UpdateSampleAndNotifyChanges()
        {
            UpdateSample();

            OnPropertyChanged(() => HasContent);

            OnPropertyChanged(() => NoContent);

            OnPropertyChanged(() => RightReplicateBorderVisible);

            OnPropertyChanged(() => LeftReplicateBorderVisible);

            OnPropertyChanged(() => TopReplicateBorderVisible);

            OnPropertyChanged(() => BottomReplicateBorderVisible);

            OnPropertyChanged(() => RightBorderVisible);

            OnPropertyChanged(() => LeftBorderVisible);

            OnPropertyChanged(() => TopBorderVisible);

            OnPropertyChanged(() => BottomBorderVisible);

            NotifyNearestWells();

            // This runs last, so overrides see the updated sample and the notifications already
            // raised.
            OnWellUpdated();
        }

        protected virtual void OnApplicationSettingsChanged()
        {
        }

        #endregion

        #region Private Methods

        private void UpdateSample()
        {
            // The handler is unhooked from the previous sample before it is replaced. Otherwise
            // the old sample would keep raising changes into this view.
            if (_sample != null)
            {
                _sample.PropertyChanged -= SampleOnPropertyChanged;
            }

            // No well, or no replicate, means no sample.
            _sample = _well != null && _well.Replicate != null ? _well.Replicate.Sample : null;

            if (_sample != null)
            {
                _sample.PropertyChanged += SampleOnPropertyChanged;
            }

            OnPropertyChanged(() => Sample);
            OnPropertyChanged(() => SampleColor);
            OnPropertyChanged(() => SampleGroups);
            OnPropertyChanged(() => Name);
            OnPropertyChanged(() => Unit);
            OnPropertyChanged(() => Concentration);
            OnPropertyChanged(() => ConcentrationVisible);
            OnPropertyChanged(() => Dilution);
            OnPropertyChanged(() => DilutionVisible);
            OnPropertyChanged(() => HasSample);
        }

        private WellViewModel GetWell(int column, int row)
        {
            return Container.GetItem(column, row) as WellViewModel;
        }

        /// <summary>
        /// Sample property changed event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="propertyChangedEventArgs">PropertyChanged event args.</param>
        private void SampleOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var sample = sender as Sample;

            // Each sample property is mapped to the dependent view properties. Unlisted properties
            // are ignored.
            if (propertyChangedEventArgs.PropertyName == PropertyHelper.GetPropertyName<string>(() => sample.Name))
            {
                OnPropertyChanged(() => Name);
            }

            if (propertyChangedEventArgs.PropertyName == PropertyHelper.GetPropertyName<decimal>(() => sample.Concentration))
            {
                OnPropertyChanged(() => Concentration);
            }

            if (propertyChangedEventArgs.PropertyName == PropertyHelper.GetPropertyName<decimal>(() => sample.Dilution))
            {
                OnPropertyChanged(() => Dilution);
            }

            // A type change moves the colour and swaps which of concentration and dilution is
            // visible and non-zero.
            if (propertyChangedEventArgs.PropertyName == PropertyHelper.GetPropertyName<Platform.Domain.SampleType>(() => sample.SampleType))
            {
                OnPropertyChanged(() => SampleColor);
                OnPropertyChanged(() => Sample);
                OnPropertyChanged(() => ConcentrationVisible);
                OnPropertyChanged(() => DilutionVisible);
                OnPropertyChanged(() => Concentration);
                OnPropertyChanged(() => Dilution);
            }

            if (propertyChangedEventArgs.PropertyName == PropertyHelper.GetPropertyName<ObservableCollection<ISampleGroup>>(() => sample.SampleGroups))
            {
                OnPropertyChanged(() => SampleGroups);
            }

            if (propertyChangedEventArgs.PropertyName == PropertyHelper.GetPropertyName<string>(() => sample.Unit))
            {
                OnPropertyChanged(() => Unit);
            }
        }

        /// <summary>
        /// Application settings changed event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Event args.</param>
        private void ApplicationSettingsSingletonOnSettingsChangedEvent(
            object sender, 
            EventArgs eventArgs)
        {
            OnPropertyChanged(() => ApplicationSettings);

            OnApplicationSettingsChanged();
        }
        #endregion
    }
}
