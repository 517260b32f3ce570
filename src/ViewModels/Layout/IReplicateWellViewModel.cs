/*
 * One well of a replicate set: the total replicate count, this well's replicate number, and its
 * row and column.
 */
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Layout
{
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

    public interface IReplicateWellViewModel : IViewModel
    {
        int ReplicateCount { get; }

        int ReplicateNumber { get; }

        int Row { get; }

        int Column { get; }
    }
}
