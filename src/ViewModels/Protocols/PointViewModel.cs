using System;

using Brimerel.MIP.Platform.Domain.General;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// A view model that represents a single point on the plate view.
    /// </summary>
    public class PointViewModel : SelectableItemViewModelBase, IPointViewModel
    {
        /// <summary>
        /// The container and point are fixed at construction, and every later member reads them
        /// without a null check.
        /// </summary>
        private readonly ISelectableGrid _container;
        private readonly WellPoint _wellPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="PointViewModel" /> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="wellPoint">The well point.</param>
        /// <param name="index">The index.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <exception cref="ArgumentNullException">
        /// wellPoint
        /// or
        /// container
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">index</exception>
        public PointViewModel(ISelectableGrid container, WellPoint wellPoint, int index, Guid viewId) : base(container, wellPoint.Row - 1, wellPoint.Column - 1, index, viewId)
        {
            // These checks run after the base constructor, which has already read wellPoint.Row
            // and wellPoint.Column, so a null well point fails with a NullReferenceException
            // before this line.
            if (wellPoint == null)
            {
                throw new ArgumentNullException(nameof(wellPoint));
            }

            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // A zero index is accepted and only negative values are rejected.
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            _container = container;
            _wellPoint = wellPoint;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return WellPoint.IsVisible;
            }

            set
            {
                // Setting the current value again raises no change notification.
                if (value.Equals(WellPoint.IsVisible))
                {
                    return;
                }

                // Visibility is stored on the shared WellPoint rather than on this view model, so
                // other holders of the same point see the change.
                WellPoint.IsVisible = value;
                OnPropertyChanged(() => IsVisible);
            }
        }

        /// <summary>
        /// Gets the well point.
        /// </summary>
        public WellPoint WellPoint
        {
            get { return _wellPoint; }
        }

        #region IBorderVisibility

        /// <summary>
        /// Specifies the visibility state of the RightBorder.
        /// </summary>
        public override bool RightBorderVisible
        {
            // Every point draws all four borders, whatever its position in the grid.
            get { return true; }
        }

        /// <summary>
        /// Specifies the visibility state of the LeftBorder.
        /// </summary>
        public override bool LeftBorderVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Specifies the visibility state of the TopBorder.
        /// </summary>
        public override bool TopBorderVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Specifies the visibility state of the BottomBorder.
        /// </summary>
        public override bool BottomBorderVisible
        {
            get { return true; }
        }
        #endregion // IBorderVisibility

        #region IEquatable

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(IPointViewModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (other == this)
            {
                return true;
            }

            // Two points are equal when they share a row and column, even if they are different
            // instances or wrap different WellPoint objects.
            if (Equals(Column, other.Column) && Equals(Row, other.Row))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>
        /// true if the specified System.Object is equal to the current System.Object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            // Only PointViewModel instances can be equal here, though Equals(IPointViewModel)
            // accepts any implementation of the interface.
            if (obj is PointViewModel other)
            {
                return Equals((IPointViewModel)other);
            }

            return false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash joins column and row, so points that compare equal by position also hash
            // alike; for example column 3 and row 5 hash the string "3-5".
            return string.Join("-", Column, Row).GetHashCode();
        }
        #endregion // IEquatable

        /// <summary>
        /// Subscribe to events for this instance.
        /// </summary>
        protected void SubscribeEvents()
        {
        }
    }
}
