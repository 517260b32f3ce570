/*
 * Makes a button act as a drop-down: once the behavior is attached, clicking the button opens the
 * button's own context menu directly below it. A button with no context menu is left alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace Brimerel.MIP.UI.SessionModule.Summary.Behaviours
{
    public class DropDownButtonBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // Passing true means the handler also runs for clicks that another handler or a
            // command has already marked as handled, so the menu still opens.
            AssociatedObject.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(AssociatedObject_Click), true);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(AssociatedObject_Click));
        }

        void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            var obj = sender as Button;
            if (obj != null && obj.ContextMenu != null)
            {
                // The target and placement are set before IsOpen so that the menu opens anchored
                // to this button's lower edge.
                obj.ContextMenu.PlacementTarget = obj;
                obj.ContextMenu.Placement = PlacementMode.Bottom;
                obj.ContextMenu.IsOpen = true;
            }
        }
    }
}
