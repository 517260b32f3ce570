using System.Collections.ObjectModel;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces
{
    /// <summary>
    /// Provides a common opportunity to handle result items for all plate sizes.
    /// </summary>
    public interface IOneDimensionalResultItemViewModel
    {
        /// <summary>
        /// Gets the name of the well.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is disabled.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is disabled; otherwise, <c>false</c>.
        /// </value>
        bool IsDisabled { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is a MicroDrop well.
        /// </summary>
        bool IsMicroDropWell { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is tooltip visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is tooltip visible; otherwise, <c>false</c>.
        /// </value>
        bool IsTooltipVisible { get; }

        /// <summary>
        /// Indicates if there is a sample for this well.
        /// </summary>
        bool HasSample { get; }

        /// <summary>
        /// Indicates of there is an assigned measurement.
        /// </summary>
        bool HasData { get; }

        /// <summary>
        /// Gets the collection of measurement values for this well.
        /// </summary>
        /// <value>
        /// The collection of measurement values for this well.
        /// </value>
        ObservableCollection<MeasurementValueModel> MeasurementValues { get; }

        /// <summary>
        /// Gets the measurement value count.
        /// </summary>
        /// <value>
        /// The measurement value count.
        /// </value>
        int MeasurementValueCount { get; }

        /// <summary>
        /// Gets the coordinates of the well.
        /// </summary>
        string Coordinates { get; }

        /// <summary>
        /// Gets a value indicating whether the proper tooltip for the given kind of result should be shown.
        /// </summary>
        bool ShowCoordinates { get; }
    }
}
