// Stand-in for DevExpress.Xpf.Editors (BaseEdit, TextEditBase, TextEdit, ComboBoxEdit with CheckedComboBoxStyleSettings, CheckEdit, ListBoxEdit) on the WPF TextBox, ComboBox, CheckBox and ListBox.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Holds the editors' EditValue property.
    /// </summary>
    public static class BaseEdit
    {
        /// <summary>
        /// The edited value; two-way by default and kept equal to the editor's text.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue",
            typeof(object),
            typeof(TextEditBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextEditBase)d).OnEditValueChanged(e.NewValue)));
    }

    /// <summary>
    /// A text editor with an EditValue.
    /// </summary>
    public class TextEditBase : TextBox
    {
        /// <summary>
        /// The edited value; the text shows it, and typing sets it to the text.
        /// </summary>
        public object EditValue
        {
            get { return this.GetValue(BaseEdit.EditValueProperty); }
            set { this.SetValue(BaseEdit.EditValueProperty, value); }
        }

        /// <summary>
        /// Copies typed text into EditValue.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (this.Text != Convert.ToString(this.EditValue))
            {
                this.EditValue = this.Text;
            }
        }

        internal void OnEditValueChanged(object value)
        {
            var text = Convert.ToString(value);
            if (this.Text != text)
            {
                this.Text = text;
            }
        }
    }

    /// <summary>
    /// A single-line text editor.
    /// </summary>
    public class TextEdit : TextEditBase
    {
    }

    /// <summary>
    /// A drop-down list editor; with <see cref="CheckedComboBoxStyleSettings"/> its items are check boxes and its
    /// EditValue is the list of the checked items, shown joined in the box.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        /// <summary>
        /// The checked items, as a list of objects; two-way by default.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue",
            typeof(object),
            typeof(ComboBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ComboBoxEdit)d).ShowEditValue()));

        /// <summary>How the items are shown.</summary>
        private BaseEditStyleSettings styleSettings;

        /// <summary>
        /// The checked items, as a list of objects.
        /// </summary>
        public object EditValue
        {
            get { return this.GetValue(EditValueProperty); }
            set { this.SetValue(EditValueProperty, value); }
        }

        /// <summary>
        /// How the editor shows its items; <see cref="CheckedComboBoxStyleSettings"/> for a list of check boxes.
        /// </summary>
        public BaseEditStyleSettings StyleSettings
        {
            get
            {
                return this.styleSettings;
            }

            set
            {
                this.styleSettings = value;
                this.ShowEditValue();
            }
        }

        /// <summary>
        /// Shows an item as a check box when the items are checked; a click sets EditValue to the checked items.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as ComboBoxItem;
            if (container == null || !(this.StyleSettings is CheckedComboBoxStyleSettings))
            {
                return;
            }

            var box = new CheckBox { Content = this.TextOf(item), IsChecked = this.CheckedItems().Contains(item), HorizontalAlignment = HorizontalAlignment.Stretch };
            box.Click += (s, e) => this.EditValue = this.Items.Cast<object>().Where(i => Equals(i, item) ? box.IsChecked == true : this.CheckedItems().Contains(i)).ToList();
            container.ContentTemplateSelector = null;
            container.Content = box;
        }

        private object[] CheckedItems()
        {
            var items = this.EditValue as IEnumerable;
            return items != null ? items.Cast<object>().ToArray() : new object[0];
        }

        private string TextOf(object item)
        {
            var property = string.IsNullOrEmpty(this.DisplayMemberPath) || item == null ? null : item.GetType().GetProperty(this.DisplayMemberPath);
            return Convert.ToString(property != null ? property.GetValue(item, null) : item);
        }

        private void ShowEditValue()
        {
            if (!(this.StyleSettings is CheckedComboBoxStyleSettings))
            {
                return;
            }

            var checkedItems = this.CheckedItems();
            foreach (var item in this.Items)
            {
                var container = this.ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
                if (container != null && container.Content is CheckBox)
                {
                    ((CheckBox)container.Content).IsChecked = checkedItems.Contains(item);
                }
            }

            this.IsEditable = true;
            this.IsReadOnly = true;
            this.Text = string.Join("; ", checkedItems.Select(this.TextOf));
        }
    }

    /// <summary>
    /// How an editor shows its value.
    /// </summary>
    public abstract class BaseEditStyleSettings
    {
    }

    /// <summary>
    /// A combo box editor's items are check boxes, its EditValue the checked items.
    /// </summary>
    public class CheckedComboBoxStyleSettings : BaseEditStyleSettings
    {
    }

    /// <summary>
    /// A check box editor.
    /// </summary>
    public class CheckEdit : CheckBox
    {
    }

    /// <summary>
    /// A list editor; its EditValue is the list of the selected items.
    /// </summary>
    public class ListBoxEdit : ListBox
    {
        /// <summary>
        /// The selected items, as a list of objects; two-way by default.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue",
            typeof(object),
            typeof(ListBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ListBoxEdit)d).SelectEditValue()));

        /// <summary>Whether the selection and EditValue are being matched, so that neither change answers the other.</summary>
        private bool syncing;

        /// <summary>
        /// The selected items, as a list of objects.
        /// </summary>
        public object EditValue
        {
            get { return this.GetValue(EditValueProperty); }
            set { this.SetValue(EditValueProperty, value); }
        }

        /// <summary>
        /// Copies the selection into EditValue.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!this.syncing)
            {
                this.syncing = true;
                this.EditValue = this.SelectedItems.Cast<object>().ToList();
                this.syncing = false;
            }
        }

        /// <summary>
        /// Selects EditValue's items again once the items were replaced.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            this.syncing = true;
            base.OnItemsChanged(e);
            this.syncing = false;
            this.SelectEditValue();
        }

        private void SelectEditValue()
        {
            if (this.syncing)
            {
                return;
            }

            this.syncing = true;
            this.UnselectAll();
            var items = this.EditValue as IEnumerable;
            foreach (var item in items != null ? items.Cast<object>().Where(i => this.Items.Contains(i)) : Enumerable.Empty<object>())
            {
                if (this.SelectionMode == SelectionMode.Single)
                {
                    this.SelectedItem = item;
                    break;
                }

                this.SelectedItems.Add(item);
            }

            this.syncing = false;
        }
    }
}
