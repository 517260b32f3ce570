namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection.Arguments
{
    using System.Windows.Input;

    /// <summary>
    /// A mouse button change sent to a grid selector.
    /// </summary>
    public class MouseArguments
    {
        /// <summary>Creates the arguments.</summary>
        public MouseArguments(MouseButton button, MouseAction action, MouseButtonState state, bool isCtrlPressed)
        {
            this.Button = button;
            this.Action = action;
            this.State = state;
            this.IsCtrlPressed = isCtrlPressed;
        }

        /// <summary>Gets the button.</summary>
        public MouseButton Button { get; private set; }

        /// <summary>Gets the action.</summary>
        public MouseAction Action { get; private set; }

        /// <summary>Gets the button state.</summary>
        public MouseButtonState State { get; private set; }

        /// <summary>Gets whether Ctrl was held.</summary>
        public bool IsCtrlPressed { get; private set; }
    }
}
