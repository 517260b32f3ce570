namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels
{
    using System;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.UserControls;

    /// <summary>
    /// An item with a name.
    /// </summary>
    public interface INamedSelectableItem
    {
        /// <summary>Gets or sets the name.</summary>
        string Name { get; set; }

        /// <summary>Gets or sets whether the item is selected.</summary>
        bool IsSelected { get; set; }

        /// <summary>Gets the in-place editor of the name, or null when it cannot be renamed.</summary>
        IEditableTextViewModel EditableName { get; }
    }

    /// <summary>
    /// An item that can be renamed in place through its <see cref="INamedSelectableItem.EditableName"/>.
    /// </summary>
    public interface IRenameable : INamedSelectableItem
    {
    }

    /// <summary>
    /// The protocol's root in the session tree.
    /// </summary>
    public interface IProtocolRootViewModel
    {
    }

    /// <summary>
    /// The plate templates offered for a plate layout.
    /// </summary>
    public interface IPlateTemplatesViewModel
    {
    }

    /// <summary>
    /// Edits an item's name in place: the edited text is written to the item when editing ends.
    /// </summary>
    public class EditableNameViewModel : NotifyBase, IEditableTextViewModel, IDisposable
    {
        private bool isBeingEdited;
        private string text;

        /// <summary>Creates the editor of an item's name.</summary>
        public EditableNameViewModel(INamedSelectableItem item)
        {
            this.Item = item;
        }

        /// <summary>Raised when editing starts or ends.</summary>
        public event EventHandler IsBeingEditedChanged;

        /// <summary>Gets the item.</summary>
        public INamedSelectableItem Item { get; private set; }

        /// <summary>Gets or sets the text being edited.</summary>
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>Gets or sets whether the name is being edited; ending it writes a non-empty text to the item.</summary>
        public bool IsBeingEdited
        {
            get
            {
                return this.isBeingEdited;
            }

            set
            {
                if (this.isBeingEdited == value || this.Item == null)
                {
                    return;
                }

                if (value)
                {
                    this.Text = this.Item.Name;
                }
                else if (!string.IsNullOrWhiteSpace(this.Text))
                {
                    this.Item.Name = this.Text.Trim();
                }

                this.isBeingEdited = value;
                this.OnPropertyChanged();
                var handler = this.IsBeingEditedChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Drops the item.</summary>
        public void Dispose()
        {
            this.IsBeingEditedChanged = null;
            this.Item = null;
        }
    }
}

namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.UserControls
{
    using System;

    /// <summary>
    /// A text that can be edited in place.
    /// </summary>
    public interface IEditableTextViewModel
    {
        /// <summary>Raised when editing starts or ends.</summary>
        event EventHandler IsBeingEditedChanged;

        /// <summary>Gets or sets whether the text is being edited.</summary>
        bool IsBeingEdited { get; set; }

        /// <summary>Gets or sets the text.</summary>
        string Text { get; set; }
    }
}
