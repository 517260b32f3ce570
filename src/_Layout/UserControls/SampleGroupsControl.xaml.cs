namespace Brimerel.MIP.UI.SessionModule._Layout.UserControls
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;

    using DevExpress.Xpf.Editors;

    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;

    /// <summary>
    /// SampleGroups User Control interaction logic
    /// </summary>
    public partial class SampleGroupsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SampleGroupsControl"/> class.
        /// </summary>
        public SampleGroupsControl()
        {
            InitializeComponent();
            // Hooked in preview so Ctrl+A is seen before the list box handles it itself.
            SampleGroupsList.PreviewKeyDown += SampleGroupsList_PreviewKeyDown;
        }

        /// <summray>
        /// Preview Key Down event handeler for Sample Group List 
        /// </summray>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void SampleGroupsList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Select-all is routed to the parent element rather than the list, so whatever
                // handles SelectAll above this control decides what gets selected.
                ApplicationCommands.SelectAll.Execute(null, Parent as IInputElement);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Key Down event handeler for New Sample Group name
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void NewSampleGroupName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The cast assumes the handler is only attached to a TextEdit, as in the markup.
                EndEdit((TextEdit)sender);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelEdit((TextEdit)sender);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Is Visible changed event handeler for New Sample Group name
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void NewSampleGroupName_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textEdit = sender as TextEdit;
            if (textEdit != null && textEdit.Name == "NewSampleGroupName")
            {
                if ((bool)e.NewValue)
                {
                    // Focus is deferred through the dispatcher because a control that has just
                    // become visible may not accept keyboard focus yet.
                    DispatcherHelper.ExecuteInBackground(delegate
                    {
                        var dispatchTextEdit = textEdit;
                        dispatchTextEdit.Focus();
                        Keyboard.Focus(dispatchTextEdit);
                        dispatchTextEdit.SelectAll();
                        // The lost-focus handler is attached each time the box becomes visible; it
                        // is removed only once the new group is gone, so repeated shows without
                        // that removal add it again.
                        dispatchTextEdit.LostKeyboardFocus += NewSampeGroupName_OnLostKeyboardFocus;
                    });
                }
            }
        }

        /// <summary>
        /// Lost keyboard focus event handeler for New Sample Group name
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Args</param>
        private void NewSampeGroupName_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textEdit = sender as TextEdit;
            if (textEdit != null && textEdit.Name == "NewSampleGroupName")
            {
                // Leaving the box commits the name just as Return does.
                EndEdit((TextEdit)sender);
            }
        }

        /// <summray>
        /// End edit function
        /// </summray>
        /// <param name="textBox">TextBox</param>
        private void EndEdit(TextEdit textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            // Pushes the typed text into the bound source first, so EndEdit on the new group sees
            // the current value and not the last committed one.
            BindingExpression binding = textBox.GetBindingExpression(BaseEdit.EditValueProperty);
            if (binding != null)
            {
                binding.UpdateSource();
            }

            var viewModel = textBox.DataContext as SampleGroupsViewModel;
            if (viewModel != null && viewModel.NewSampleGroup != null)
            {
                viewModel.NewSampleGroup.EndEdit();
                // The view model clears NewSampleGroup when the edit finishes; only then is the
                // focus handler detached. If EndEdit leaves the group in place, the handler stays
                // and a later focus loss tries again.
                if (viewModel.NewSampleGroup == null)
                {
                    textBox.LostKeyboardFocus -= NewSampeGroupName_OnLostKeyboardFocus;
                }
            }
        }

        /// <summary>
        /// Cancle edit function
        /// </summary>
        /// <param name="textBox">TextBox</param>
        private void CancelEdit(TextEdit textBox)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            var viewModel = textBox.DataContext as SampleGroupsViewModel;
            if (viewModel != null && viewModel.NewSampleGroup != null)
            {
                // Unlike EndEdit, the typed text is not pushed to the source before cancelling.
                viewModel.NewSampleGroup.Cancel();
                // Same detach rule as in EndEdit: the handler is removed only once the view model
                // has dropped the new group.
                if (viewModel.NewSampleGroup == null)
                {
                    textBox.LostKeyboardFocus -= NewSampeGroupName_OnLostKeyboardFocus;
                }
            }
        }
    }
}
