/*
 * Menu entry for one comparison in the comparison popup. Its command hands the comparison straight
 * to the popup, which raises ValueChanged at once instead of waiting for OK.
 */
using System.Collections.Generic;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class ComparisonPopupItemViewModel : IMenuItemViewModel
    {
        ComparisonPopupViewModel _menu;

        public ComparisonPopupItemViewModel(QCComparison comparison, ComparisonPopupViewModel menu)
        {
            _menu = menu;
            Comparison = comparison;

            MenuItems = new List<IMenuItemViewModel>();
            Command = new RelayCommand(_ =>
            {
                // A change is raised on every click, even when the comparison equals the item's
                // current one.
                _menu.OnRulePropertyChanged(Comparison);
            });
        }

        public QCComparison Comparison { get; private set; }

        public string Text { get { return Comparison.Translate(); } }
        public IList<IMenuItemViewModel> MenuItems { get; set; }
        public RelayCommand Command { get; set; }
    }
}
