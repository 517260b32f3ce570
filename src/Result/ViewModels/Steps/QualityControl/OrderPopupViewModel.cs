/*
 * Edits the ordered list of sample references a rule uses. Update copies the item's entries into
 * OrderItems, sorted by OrderNumber, and fills Samples with the plate's sample names. The add,
 * remove and move commands then edit that list, each guarded by a can-execute check. The entries
 * in OrderItems are the same objects as in the item, so renumbering changes the item directly. OK
 * raises ValueChanged with a new list copied from OrderItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class OrderPopupViewModel : QCRulePropertyPopupViewModel<List<QCOrderItem>>
    {
        public OrderPopupViewModel(Guid viewId)
            : base(viewId)
        {
            AddCommand = new RelayCommand(o => 
            {
                AddSample();
            }, o => CanAdd());
            RemoveCommand = new RelayCommand(o =>
            {
                RemoveSample();
            }, o => SelectedOrderItem != null);
            MoveDownCommand = new RelayCommand(o =>
            {
                Move(1);
            }, o => CanMoveDown());
            MoveUpCommand = new RelayCommand(o =>
            {
                Move(-1);
            }, o => CanMoveUp());

            Samples = new ObservableCollection<string>();
        }

        public RelayCommand AddCommand { get; private set; }
        public RelayCommand RemoveCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand MoveUpCommand { get; private set; }

        public ObservableCollection<QCOrderItem> OrderItems { get; set; }

        public ObservableCollection<string> Samples { get; private set; }

        public string SelectedSample
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public QCOrderItem SelectedOrderItem
        {
            get { return Get<QCOrderItem>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Pairs of each entry with its OrderNumber, taken when Update runs and used to put the
        /// numbers back on cancel.
        /// </summary>
        private List<KeyValuePair<QCOrderItem, int>> originalOrderNumbers = new List<KeyValuePair<QCOrderItem, int>>();

        public override void Update(QCItem item, QualityControlStepViewModel stepViewModel)
        {
            base.Update(item, stepViewModel);
            UpdateSamples(stepViewModel.PlateLayout);
            // The snapshot is taken before any command can renumber, and each key is the entry
            // object itself.
            originalOrderNumbers = item.OrderItems.Select(x => new KeyValuePair<QCOrderItem, int>(x, x.OrderNumber)).ToList();
            OrderItems = new ObservableCollection<QCOrderItem>(item.OrderItems.OrderBy(x => x.OrderNumber));
            OnPropertyChanged(() => OrderItems);
        }

        protected override void OnClosed(bool accept)
        {
            // Cancel raises nothing, so added or removed entries are dropped; renumbering done on
            // shared items is undone.
            if (accept)
                RaiseValueChanged(OrderItems.ToList());
            else
                foreach (var pair in originalOrderNumbers)
                    pair.Key.OrderNumber = pair.Value;
        }

        protected override List<QCOrderItem> GetRulePropertyValue(QCItem item)
        {
            return item.OrderItems;
        }

        private void UpdateSamples(PlateLayout layout)
        {
            // A null layout yields an empty sample list, and names are listed alphabetically.
            var samples = layout != null ? layout.GetAllSamples(true).ToList() : new List<Sample>();

            Samples.Clear();
            foreach (var s in samples.OrderBy(x => x.Name).ToList())
                Samples.Add(s.Name);
        }

        private void AddSample()
        {
            if (SelectedSample == null)
                return;

            // The new entry is appended with number Count + 1, so with three entries it gets 4.
            // Its Item text wraps the name in brackets, the same form that CanAdd compares
            // against.
            var orderItem = new QCOrderItem()
                {
                    Id = Guid.NewGuid(),
                    Item = string.Format("[{0}]", SelectedSample),
                    OrderNumber = OrderItems.Count + 1
                };

            OrderItems.Add(orderItem);
            OnPropertyChanged(() => OrderItems);
        }

        private void RemoveSample()
        {
            if (SelectedOrderItem == null)
                return;

            OrderItems.Remove(SelectedOrderItem);
            // The selection is cleared so the remove and move commands disable, then the remaining
            // entries are renumbered. Removing the second of three leaves numbers 1 and 2.
            SelectedOrderItem = null;

            UpdateOrderNumbers();

            OnPropertyChanged(() => OrderItems);
        }

        private void Move(int delta)
        {
            if (SelectedOrderItem == null)
                return;

            var index = OrderItems.IndexOf(SelectedOrderItem);
            var newIndex = index + delta;
            // Out-of-range moves are ignored. Moving the first entry up gives newIndex -1 and
            // returns.
            if(index < 0 || newIndex < 0 || newIndex >= OrderItems.Count)
                return;

            OrderItems.Move(index, newIndex);
            UpdateOrderNumbers();

            OnPropertyChanged(() => OrderItems);
        }

        private bool CanAdd()
        {
            if (SelectedSample == null)
                return false;

            var item = String.Format("[{0}]", SelectedSample);
            // A sample already in the list, compared as "[Name]", cannot be added twice.
            return OrderItems.All(x => x.Item != item);
        }

        private bool CanMoveDown()
        {
            var index = SelectedOrderItem != null ? OrderItems.IndexOf(SelectedOrderItem) : -1;
            // True only when an entry is selected, present and not last, because IndexOf returns
            // -1 for an entry not in the list.
            return index >= 0 && index < OrderItems.Count - 1;
        }

        private bool CanMoveUp()
        {
            return SelectedOrderItem != null && OrderItems.IndexOf(SelectedOrderItem) > 0;
        }

        private void UpdateOrderNumbers()
        {
            // Numbers are 1-based positions, written onto the entries shared with the item.
            for (int i = 0; i < OrderItems.Count; i++)
                OrderItems[i].OrderNumber = i + 1;
        }
    }
}
