namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces
{
    /// <summary>
    /// Adds the saturation flag and a graph to the one-dimensional result item, so one view model
    /// serves both plain and graphed results.
    /// </summary>
    public interface ITwoDimensionalResultItemViewModel : IOneDimensionalResultItemViewModel
    {
        /// <summary>
        /// Gets a value which indicates whether the results are saturated or not.
        /// </summary>
        bool IsSaturated { get; }

        /// <summary>
        /// Gets the graph.
        /// </summary>
        Brimerel.MIP.UI.SessionModule.ViewModels.Results.ResultGraphViewModel Graph { get; }
    }
}
