using System;
using System.Collections.ObjectModel;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels
{
    /// <summary>
    /// Definition of the dynamic grid view model.
    /// </summary>
    public interface IDynamicGridViewModel
    {
        /// <summary>
        /// Raised when the results are updated to refresh the grid.
        /// </summary>
        event EventHandler RefreshRequested;

        /// <summary>
        /// The settings of the grid
        /// </summary>
        GridSettings Settings { get; }

        /// <summary>
        /// Gets a collection of the results.
        /// </summary>
        ObservableCollection<DynamicDictionary> DynamicResults { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the loading indication is active.
        /// </summary>
        bool IsLoading { get; set; }

        /// <summary>
        /// Gets the column sort info provider.
        /// </summary>
        IColumnSortInfoProvider SortInfoProvider { get; }

        /// <summary>
        /// Gets or sets a value indicating whether sorting of columns is allowed.
        /// </summary>
        bool IsSortingAllowed { get; set; }

        /// <summary>
        /// Restore the sort settings of the grid view model.
        /// </summary>
        void RestoreSortInfo();
    }
}
