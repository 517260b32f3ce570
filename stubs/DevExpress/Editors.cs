// Stand-in for DevExpress.Xpf.Editors (BaseEdit, TextEditBase, TextEdit, ComboBoxEdit, CheckEdit, ListBoxEdit) on the WPF TextBox, ComboBox, CheckBox and ListBox.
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
    /// A drop-down list editor.
    /// </summary>
    public class ComboBoxEdit : ComboBox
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
