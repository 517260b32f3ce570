/*
 * A menu item that holds its text and command and nests child items of the same type.
 */
using System.Collections.Generic;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public interface IMenuItemViewModel
    {
        string Text { get; }

        IList<IMenuItemViewModel> MenuItems { get; }

        RelayCommand Command { get; }
    }
}
