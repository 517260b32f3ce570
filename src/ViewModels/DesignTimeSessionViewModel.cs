using System.Collections.ObjectModel;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    // This class only exists to make the designer work, ignore in calulation of test coverage.
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class DesignTimeSessionViewModel
    {
        public DesignTimeSessionViewModel()
        {
            Items = new ObservableCollection<BaseTreeViewModel>();
            Items.Add(new SessionRootViewModel() { Name = "Root" });
            // The flat list is the same collection instance as Items, not a copy.
            FlatTreeList = Items;

            IsTreeEnabled = true;

            SelectedItem = Items[0];
            // The root is set busy before it is selected; selecting it sets busy again through
            // IsSelected.
            SelectedItem.IsBusy = true;
            Items[0].IsSelected = true;
        }

        public ObservableCollection<BaseTreeViewModel> Items { get; set; }

        /// <summary>
        /// Flattened structure of <see cref="Items"/>
        /// </summary>
        public ObservableCollection<BaseTreeViewModel> FlatTreeList { get; set; }

        public bool IsTreeEnabled { get; set; }

        public BaseTreeViewModel SelectedItem { get; set; }
        public AddCommentViewModel AddCommentViewModel { get; set; }
    }
}
