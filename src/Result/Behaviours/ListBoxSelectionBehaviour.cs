using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.Behaviours
{
    /// <summary>
    /// Binds the selection of a multiple-selection list box to a view model's list: the list's items are selected
    /// (an entity matched by its id), and a selection made in the list box is handed back as a new list.
    /// </summary>
    public class ListBoxSelectionBehaviour
    {
        /// <summary>
        /// The selected items, bound two-way by default.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
                DependencyProperty.RegisterAttached(
                        "SelectedItems",
                        typeof(IList),
                        typeof(ListBoxSelectionBehaviour),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemsChanged));

        /// <summary>
        /// Set while the list box's selection is written from the bound list, so that writing is not handed back.
        /// </summary>
        private static readonly DependencyProperty IsSelectingProperty =
                DependencyProperty.RegisterAttached("IsSelecting", typeof(bool), typeof(ListBoxSelectionBehaviour));

        /// <summary>
        /// Set once the list box's selection and items are followed.
        /// </summary>
        private static readonly DependencyProperty IsFollowedProperty =
                DependencyProperty.RegisterAttached("IsFollowed", typeof(bool), typeof(ListBoxSelectionBehaviour));

        /// <summary>
        /// Gets the selected items of the list box.
        /// </summary>
        public static IList GetSelectedItems(ListBox listBox)
        {
            return (IList)listBox.GetValue(SelectedItemsProperty);
        }

        /// <summary>
        /// Sets the items to select in the list box.
        /// </summary>
        public static void SetSelectedItems(ListBox listBox, IList selectedItems)
        {
            listBox.SetValue(SelectedItemsProperty, selectedItems);
        }

        private static void OnSelectedItemsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var listBox = (ListBox)dependencyObject;
            if (!(bool)listBox.GetValue(IsFollowedProperty))
            {
                listBox.SetValue(IsFollowedProperty, true);
                listBox.SelectionChanged += OnSelectionChanged;
                ((INotifyCollectionChanged)listBox.Items).CollectionChanged += (s, a) => Select(listBox);
            }

            Select(listBox);
        }

        private static void Select(ListBox listBox)
        {
            if ((bool)listBox.GetValue(IsSelectingProperty))
            {
                return;
            }

            var selected = GetSelectedItems(listBox) ?? new object[0];
            listBox.SetValue(IsSelectingProperty, true);
            listBox.SelectedItems.Clear();
            foreach (var item in listBox.Items.Cast<object>().Where(i => selected.Cast<object>().Any(s => IsSame(i, s))))
            {
                listBox.SelectedItems.Add(item);
            }

            listBox.SetValue(IsSelectingProperty, false);
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = (ListBox)sender;

            // Items that left the list box (its items were replaced) are no choice of the user's.
            if ((bool)listBox.GetValue(IsSelectingProperty) || e.RemovedItems.Cast<object>().Any(i => !listBox.Items.Contains(i)))
            {
                return;
            }

            listBox.SetValue(IsSelectingProperty, true);
            listBox.SetCurrentValue(SelectedItemsProperty, listBox.SelectedItems.Cast<object>().ToList());
            listBox.SetValue(IsSelectingProperty, false);
        }

        private static bool IsSame(object item, object selected)
        {
            var entity = item as Entity;
            var selectedEntity = selected as Entity;
            return Equals(item, selected) || (entity != null && selectedEntity != null && entity.Id == selectedEntity.Id);
        }
    }
}
