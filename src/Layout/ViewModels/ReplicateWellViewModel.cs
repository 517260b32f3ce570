namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    using System;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Layout;

    /// <summary>
    /// Replicate well view model class.
    /// </summary>
    public class ReplicateWellViewModel : PlateLayoutViewModelBase, IReplicateWellViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReplicateWellViewModel"/> class.
        /// </summary>
        /// <param name="viewId">The view id.</param>
        public ReplicateWellViewModel(Guid viewId)
            : base(viewId)
        {
        }

        /// <summary>
        /// Gets or sets the replicate count.
        /// </summary>
        public int ReplicateCount { get; set; }

        /// <summary>
        /// Gets or sets the replicate number.
        /// </summary>
        public int ReplicateNumber { get; set; }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        public int Column { get; set; }
    }
}
