/*
 * A selectable point wrapping a WellPoint, with a visibility toggle and equality against other
 * point view models.
 */
namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    using System;
    using Brimerel.MIP.Platform.Domain.General;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

    public interface IPointViewModel : ISelectableItem, IViewModel, IEquatable<IPointViewModel>
    {
        bool IsVisible { get; set; }

        WellPoint WellPoint { get; }
    }
}
