using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Classification;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces
{
    /// <summary>
    /// Provides a one dimensional graph representation of classifications
    /// </summary>
    public interface IClassificationResultItemViewModel : IOneDimensionalResultItemViewModel
    {
        /// <summary>
        /// Gets or sets the cutoff limit.
        /// </summary>
        /// <value>The cutoff limit.</value>
        CutoffLimitViewModel CutoffLimit { get; set; }
    }
}
