/*
 * Popup that lists the six comparisons a rule can use, with one item view model for each. A choice
 * takes effect through the item's command, so closing the popup with OK or Cancel reports nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class ComparisonPopupViewModel : QCRulePropertyPopupViewModel<QCComparison>
    {
        /// <summary>
        /// Same comparisons in the same order as the add menu's default list.
        /// </summary>
        private static List<QCComparison> _menu = new List<QCComparison>()
            {
                QCComparison.LessThan,
                QCComparison.GreaterThan,
                QCComparison.Between,
                QCComparison.NotBetween,
                QCComparison.LessOrGreaterThan,
                QCComparison.GreaterOrEqual
            };

        public ComparisonPopupViewModel(Guid viewId)
            : base(viewId)
        {
            CreateContextMenu();
        }

        protected override QCComparison GetRulePropertyValue(QCItem item)
        {
            return item.Comparison;
        }

        protected override void OnClosed(bool accept)
        {
        }

        private void CreateContextMenu()
        {
            List<IMenuItemViewModel> list = new List<IMenuItemViewModel>();

            foreach (QCComparison c in _menu)
                list.Add(new ComparisonPopupItemViewModel(c, this));

            // The list is static, so every popup instance shows the same choices, built once in
            // the constructor.
            MenuItems = new ObservableCollection<IMenuItemViewModel>(list);
        }
    }
}
