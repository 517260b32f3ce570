using System;
using System.Drawing;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Replicate = Brimerel.MIP.UI.SessionModule.Layout.Model.Replicate;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// A class that represents an item in clipboard
    /// </summary>
    public sealed class ClipboardItemViewModel : DisposableViewModelBase, IClipboardItem, IEquatable<ClipboardItemViewModel>
    {
        #region Constructors

        /// <summary>
        /// The constructor is private so items are made only through the factories, which set
        /// WellId and Sample. Guid.Empty means there is no linked specific blank sample.
        /// </summary>
        private ClipboardItemViewModel()
        {
            SpesificBlankSampleId = Guid.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating if this is a copied value.
        /// </summary>
        public bool IsCopied { get; set; }

        /// <summary>
        /// Gets a value indicating if this is a cut value.
        /// </summary>
        public bool IsCut { get; set; }

        private bool _isSelected = false;

        /// <summary>
        /// Gets/sets the selection state of the sample
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Returns early when the value is unchanged, so no change notification is raised
                // for a redundant set.
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;                
                OnPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// Gets the name of the sample
        /// </summary>
        public String Name
        {
            get
            {
                return Sample.Name;
            }
        }

        /// <summary>
        /// Gets the unit of the sample
        /// </summary>
        public String Unit
        {
            get
            {
                return Sample.Unit;
            }
        }

        /// <summary>
        /// Gets the concentration of the sample
        /// </summary>
        public Decimal Concentration
        {
            get
            {
                return Sample.Concentration;
            }
        }

        /// <summary>
        /// Gets the dilution of the sample
        /// </summary>
        public Decimal Dilution
        {
            get
            {
                return Sample.Dilution;
            }
        }

        /// <summary>
        /// Gets/sets the spesific blank sample unique identifier.
        /// </summary>
        /// <value>
        /// The spesific blank sample unique identifier.
        /// </value>
        public Guid SpesificBlankSampleId { get; set; }

        /// <summary>
        /// Gets a boolean value indicating if concentration of this sample is visible
        /// </summary>
        public bool ConcentrationVisible
        {
            get
            {
                // Concentration is shown only for standards and unknowns, while dilution is shown
                // only for controls. A blank shows neither.
                return Sample.SampleType == SampleType.Standard || Sample.SampleType == SampleType.Unknown;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating if dilution of this sample is visible
        /// </summary>
        public bool DilutionVisible
        {
            get
            {
                return Sample.SampleType == SampleType.Control;
            }
        }

        /// <summary>
        /// Gets the type of the sample
        /// </summary>
        public SampleType SampleType
        {
            get
            {
                return Sample.SampleType;
            }
        }

        /// <summary>
        ///     Gets the color of the sample
        /// </summary>
        public Color SampleColor
        {
            get
            {
                return WellViewModel.GetSampleColor(Sample);
            }
        }

        /// <summary>
        /// Gets the color of the sample with intensity according to the theme.
        /// </summary>
        /// <value>
        /// The color with theme intensity.
        /// </value>
        public Color LightSampleColor
        {
            get
            {
                return Brimerel.MIP.Platform.Domain.Helpers.GetLightSampleColor(SampleType, UI.App.WpfUI.Common.ThemeObject.DefaultInstance.Theme);
            }
        }

        /// <summary>
        /// Gets the names of the sample groups of the sample
        /// </summary>
        public String SampleGroups
        {
            get
            {
                // Only this getter checks Sample for null; the other sample-backed properties
                // throw if Sample is null.
                if (Sample != null)
                {
                    var groupNames = Sample.SampleGroups.Select(g => g.Name).ToArray();
                    // Example: groups named A and B give "A, B"; a sample with no groups gives an
                    // empty string.
                    return String.Join(", ", groupNames);
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has content.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has content; otherwise, <c>false</c>.
        /// </value>
        public bool HasContent
        {
            get
            {
                // Every item built by the factories holds a sample, so it always reports content.
                return true;
            }
        }

        /// <summary>
        /// Gets the unique id of the well in which the well is the copied/cut value.
        /// </summary>
        /// <value>
        /// The unique id of the well.
        /// </value>
        public Guid WellId { get; private set; }

        /// <summary>
        /// Gets the sample which is belong to copied/cut value 
        /// </summary>
        public Brimerel.MIP.UI.SessionModule.Layout.Model.Sample Sample { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a cut item.
        /// </summary>
        /// <param name="well">The well.</param>
        /// <returns>
        /// The cut instance.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">well</exception>
        public static ClipboardItemViewModel CreateCutItem(WellViewModel well)
        {
            if (well == null)
            {
                throw new ArgumentNullException("well");
            }

            // A well that is empty or has no sample yields null rather than an item, so callers
            // must expect null as well as an exception.
            if (well.Well == null || well.Sample == null)
            {
                return null;
            }

            var item = new ClipboardItemViewModel { IsCopied = false, IsCut = true };

            item.WellId = well.Well.Id;
            // The sample is taken from the well's replicate, not from the well view model's own
            // Sample. That one is checked only for null and for IsSpecificBlank.
            item.Sample = well.Well.Replicate.Sample;

            // A specific blank is only usable with its linked sample, so a cut of one must carry
            // that sample's id. If none is found, this throws instead of returning an item that
            // would paste without its link.
            if (well.Sample.IsSpecificBlank)
            {
                var sampleId = well.GetSampleId();
                if (sampleId == Guid.Empty)
                {
                    throw new InvalidOperationException("Sample for spesific blank couldn't be found.");
                }
                item.SpesificBlankSampleId = sampleId;
            }

            return item;
        }

        /// <summary>
        /// Creates the copy item.
        /// </summary>
        /// <param name="well">The well.</param>
        /// <returns>
        /// The copy instance.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">well</exception>
        public static ClipboardItemViewModel CreateCopyItem(WellViewModel well)
        {
            if (well == null)
            {
                throw new ArgumentNullException("well");
            }

            if (well.Well == null || well.Sample == null)
            {
                return null;
            }

            // Copies never record a specific blank link; SpesificBlankSampleId stays Guid.Empty
            // from the constructor even for a specific blank sample.
            return new ClipboardItemViewModel { IsCopied = true, IsCut = false, WellId = well.Well.Id, Sample = well.Well.Replicate.Sample };
        }

        public bool Equals(ClipboardItemViewModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two items are equal when both the source well and the sample match, so the same well
            // cut twice is one item. This dereferences Sample on both sides, which every factory
            // sets to a non-null sample.
            return WellId == other.WellId && Sample.Id == other.Sample.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var item = obj as ClipboardItemViewModel;
            return item != null && Equals(item);
        }

        public override int GetHashCode()
        {
            // Hashes the same two keys that Equals compares, so equal items get equal hash codes.
            // WellId and Sample.Id must not change while the item sits in a hash-based collection.
            return String.Join("-", WellId, Sample.Id).GetHashCode();
        }

        /// <summary>
        /// Builds a cut item from a replicate and well id rather than a well view model. A null
        /// sample gives null, an empty well id throws, and a specific blank with no linked id
        /// throws, matching the other cut factory.
        /// </summary>
        internal static ClipboardItemViewModel CreateCutItem(Replicate replicate, Guid wellId, Guid spesificBlankSampleId = default(Guid))
        {
            if (replicate == null)
            {
                throw new ArgumentNullException("replicate");
            }

            if (replicate.Sample == null)
            {
                return null;
            }

            if (wellId == Guid.Empty)
            {
                throw new ArgumentException("Guid is missing.", "wellId");
            }

            var item = new ClipboardItemViewModel { IsCopied = false, IsCut = true };

            item.WellId = wellId;
            item.Sample = replicate.Sample;

            if (replicate.Sample.IsSpecificBlank)
            {
                var sampleId = spesificBlankSampleId;
                if (sampleId == Guid.Empty)
                {
                    throw new InvalidOperationException("Sample for spesific blank couldn't be found.");
                }
                item.SpesificBlankSampleId = sampleId;
            }

            return item;
        }

        internal void RefreshSampleUpdate(Brimerel.MIP.Platform.Domain.Sample domSample)
        {
            if (domSample == null)
            {
                throw new ArgumentNullException("domSample");
            }

            // Swaps in a freshly mapped model sample, so every property that reads from Sample
            // must be raised again below or bound views keep showing the old values.
            Sample = ModelMapper.Map<Brimerel.MIP.Platform.Domain.Sample, Brimerel.MIP.UI.SessionModule.Layout.Model.Sample>(domSample);
            OnPropertyChanged(() => Name);
            OnPropertyChanged(() => Concentration);
            OnPropertyChanged(() => ConcentrationVisible);
            OnPropertyChanged(() => Dilution);
            OnPropertyChanged(() => DilutionVisible);
            // Raised as well because bindings may read the Sample object itself, which has just
            // been replaced.
            OnPropertyChanged(() => Sample);
            OnPropertyChanged(() => SampleColor);
            OnPropertyChanged(() => SampleGroups);
            OnPropertyChanged(() => SampleType);
            OnPropertyChanged(() => Unit);
        }

        /// <summary>
        /// The sample colours depend on the current theme, so both colour properties are raised
        /// again after the base class handles the change.
        /// </summary>
        protected override void OnThemeChanged(string theme)
        {
            base.OnThemeChanged(theme);
            OnPropertyChanged(() => SampleColor);
            OnPropertyChanged(() => LightSampleColor);
        }

        #endregion
    }
}
