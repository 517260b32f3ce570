/*
 * A keyed selectable item for a container that may hold a sample, exposing a flag alongside the
 * sample.
 */
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    public interface IKeyedSampleContainerSelectableItem : IKeyedSelectableItem
    {
        bool HasSample { get; }

        Sample Sample { get; }
    }
}
