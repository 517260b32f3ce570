namespace Brimerel.MIP.UI.SessionModule.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.UserControls;

    /// <summary>
    /// The in-place name editor of a tree node: the text box, whose data context is the node's
    /// <see cref="IEditableTextViewModel"/>, takes the focus when it is shown and ends the edit on Enter or
    /// when it loses the focus.
    /// </summary>
    public class EditableNameBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Handles the text box's events.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.IsVisibleChanged += this.OnIsVisibleChanged;
            this.AssociatedObject.KeyDown += this.OnKeyDown;
            this.AssociatedObject.LostKeyboardFocus += this.OnLostKeyboardFocus;
        }

        /// <summary>
        /// Stops handling the text box's events.
        /// </summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.IsVisibleChanged -= this.OnIsVisibleChanged;
            this.AssociatedObject.KeyDown -= this.OnKeyDown;
            this.AssociatedObject.LostKeyboardFocus -= this.OnLostKeyboardFocus;
            base.OnDetaching();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.AssociatedObject.IsVisible)
            {
                this.AssociatedObject.Focus();
                this.AssociatedObject.SelectAll();
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.EndEdit();
                e.Handled = true;
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.EndEdit();
        }

        private void EndEdit()
        {
            var editableName = this.AssociatedObject.DataContext as IEditableTextViewModel;
            if (editableName != null)
            {
                editableName.IsBeingEdited = false;
            }
        }
    }
}
