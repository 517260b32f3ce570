using System;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout;
using Brimerel.MIP.UI.SessionModule.Layout.Model;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>
    ///     Represents a cuvette.
    /// </summary>
    public abstract class CuvetteViewModelBase : WellViewModel
    {
        #region Fields

        protected Plate _plate;

        #endregion

        #region Constructors

        /// <summary>
        /// The base constructor gets index for both the item index and the first position
        /// coordinate, with 0 for the other, so a cuvette sits in a single row; the same pair must
        /// be kept by UpdateIndexAndPosition.
        /// </summary>
        protected CuvetteViewModelBase(ISelectable container, Plate plate, Well well, int index, Guid viewId) :
            base(container, well, index, 0, index, viewId)
        {
            // The plate is checked before assignment because PlateId, ItemKey and ItemName
            // dereference it without a null check.
            if (plate == null) throw new ArgumentNullException("plate");

            _plate = plate;
        }

        #endregion

        #region Interface

        #region Properties

        public Plate Plate
        {
            get { return _plate; }
        }

        #endregion

        #region Overrides of WellViewModel

        /// <summary>
        ///     Gets a value indicating whether this instance represents a
        ///     microdrop well.
        /// </summary>
        /// <value>
        ///     Always <c>false</c> for cuvettes.
        /// </value>
        public override bool IsMicroDropWell
        {
            get { return false; }
        }

        /// <summary>   Gets the item key. </summary>
        /// <value> The item key. </value>
        public override string ItemKey
        {
            get
            {
                // No data gives an empty key, data without a sample gives the bare plate id, and a
                // sampled cuvette gives GetKey, e.g. "<plate id>: A".
                return !HasData
                    ? string.Empty
                    : !HasSample
                        ? PlateId.ToString()
                        : GetKey();
            }
        }

        /// <summary>   Gets the-name of the item. </summary>
        /// <value> The name of the item. </value>
        public override string ItemName
        {
            get
            {
                // Mirrors ItemKey but with the plate name, e.g. "Plate 1" without a sample and
                // "Plate 1: A" with one.
                return !HasData
                    ? string.Empty
                    : !HasSample
                        ? Plate.Name
                        : String.Format("{0}: {1}", Plate.Name, Name);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether to show coordinates.
        /// </summary>
        /// <value>
        ///     Always <c>false</c>.
        /// </value>
        public override bool ShowCoordinates
        {
            get { return false; }
        }

        /// <summary>   Test if this object is considered equal to another. </summary>
        /// <param name="other">    The object to compare to this object. </param>
        /// <returns>   True if the objects are considered equal, false if they are not. </returns>
        public override bool Equals(ISelectableItem other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            var otherCuvette = other as CuvetteViewModelBase;
            // Equality rests on the well id alone, so two view models over the same well count as
            // equal whatever their index or plate.
            return otherCuvette != null && Well.Id == otherCuvette.Well.Id;
        }

        /// <summary>   Serves as a hash function for this object. </summary>
        /// <returns>   A hash code for this object. </returns>
        public override int GetHashCode()
        {
            // Must stay on Well.Id to agree with Equals, or equal cuvettes would land in different
            // hash buckets.
            return Well.Id.GetHashCode();
        }

        /// <summary>
        ///     Gets the key which identifies this <see cref="WellViewModel" /> instance uniquely.
        ///     The key is the plate id, followed by the well name if present.
        /// </summary>
        /// <returns>
        ///     The key identifiying the <see cref="WellViewModel" /> instance
        ///     uniquely.
        /// </returns>
        public override string GetKey()
        {
            // An empty or null name falls back to the bare plate id, so cuvettes of one plate
            // without names share a key.
            return string.IsNullOrEmpty(Name) ? PlateId.ToString() : string.Format("{0}: {1}", PlateId, Name);
        }

        #endregion

        #endregion

        #region Non-interface

        #region Data members

        #region Properties

        /// <summary>
        ///     Gets the plate id.
        /// </summary>
        public Guid PlateId
        {
            get { return Plate.Id; }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>   Updates the index and position described by index. </summary>
        /// <param name="index">    Zero-based index of the. </param>
        internal void UpdateIndexAndPosition(int index)
        {
            // Position is set before the index; the row coordinate is always 0, matching the
            // constructor.
            UpdatePosition(index, 0);
            UpdateIndex(index);
        }

        internal void UpdateNearest()
        {
            NotifyNearestWells();
            NotifyNearestChange();
        }

        /// <summary>
        /// The parameter defaults to null, but a call without a plate always throws.
        /// </summary>
        internal virtual void UpdatePlate(Platform.Domain.Plate domPlate = null)
        {
            if (domPlate == null)
            {
                throw new InvalidOperationException("Plate is missing.");
            }
            // The domain plate is mapped to a new layout plate that replaces the field, and the
            // change is then announced for bindings.
            _plate = ModelMapper.Map<Platform.Domain.Plate, Plate>(domPlate);
            OnPropertyChanged(() => Plate);
        }

        #endregion

        #endregion
    }
}
