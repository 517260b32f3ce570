/*
 * A selectable item that also exposes a string key and a name.
 */
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    public interface IKeyedSelectableItem : ISelectableItem
    {
        string ItemKey { get; }

        string ItemName { get; }
    }
}
