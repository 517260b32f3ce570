/*
 * Point selection inside a well: it exposes the well grid, all points and the selected subset. It
 * offers commands to select all, clear, or pick a horizontal line, a vertical line or a circle,
 * and raises an event when the selector state changes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Brimerel.MIP.Platform.Domain.General;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Brimerel.MIP.Platform.Domain.General;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

    public interface IWellGridViewModel : IViewModel, ISelectable
    {
        event EventHandler<SelectionInformation> SelectorStateChanged;

        WellGrid WellGrid { get; }

        IList<IPointViewModel> Points { get; }
        
        IList<IPointViewModel> SelectedPoints { get; }
        
        ICommand SelectAllCommand { get; }

        ICommand DeselectAllCommand { get; }

        ICommand SelectHorizontalLineCommand { get; }

        ICommand SelectVerticalLineCommand { get; }

        ICommand SelectCircleCommand { get; }

        /// <summary>
        /// Takes a two-dimensional boolean mask and reports a boolean result to the caller.
        /// </summary>
        bool Update(bool[,] selection);

        bool UpdateDiameterPointCount(int diameterPointCount, bool selectAll = false);
    }
}
