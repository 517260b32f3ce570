namespace Brimerel.MIP.UI.App.WpfUI.Common.Events
{
    using System;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Asks the module of the given type to open a modal dialog.
    /// </summary>
    public class OpenModalDialogEvent : CompositePresentationEvent<DialogEventParamater>
    {
    }

    /// <summary>
    /// Names the module that should open a modal dialog.
    /// </summary>
    public class DialogEventParamater
    {
        /// <summary>Gets or sets the module type.</summary>
        public Type ModuleType { get; set; }
    }
}
