/*
 * Represents one entry of the add-rule menu that AddItemContextMenu builds. An entry made with
 * only a subject acts as a parent, and its children each carry a comparison. Selecting a leaf asks
 * the menu to raise its add request.
 */
using System.Collections.Generic;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class AddMenuItemViewModel : IMenuItemViewModel
    {
        AddItemContextMenu _menu;

        public AddMenuItemViewModel(QCSubject subject, AddItemContextMenu menu)
        {
            _menu = menu;
            Subject = subject;

            MenuItems = new List<IMenuItemViewModel>();
            // IsParentItem is read when the command runs, so children assigned later through
            // MenuItems make the entry a parent that raises nothing. A subject with an empty
            // comparison list, such as Sample or User in the menu table, stays a leaf and reports
            // LessThan.
            Command = new RelayCommand(_ =>
            {
                if(!IsParentItem)
                    _menu.OnItemSelected(Subject, Comparison.HasValue ? Comparison.Value : QCComparison.LessThan);
            });
        }

        public AddMenuItemViewModel(QCSubject subject, QCComparison comparison, AddItemContextMenu menu)
            : this(subject, menu)
        {
            Comparison = comparison;
        }


        public QCSubject Subject { get; private set; }
        public QCComparison? Comparison { get; private set; }
        public string Text { get { return Comparison.HasValue ? Reader_Domain.ResourceManager.GetString(Comparison.Value.ToString()) : Reader_Domain.ResourceManager.GetString(Subject.ToString()); } }
        public bool IsParentItem { get { return MenuItems.Count > 0; } }
        public IList<IMenuItemViewModel> MenuItems { get; set; }
        public RelayCommand Command { get; set; }
    }
}
