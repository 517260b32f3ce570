namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Asks the shell to open a session (from its file, or the one given) in a view.
    /// </summary>
    public class OpenSessionView : CompositePresentationEvent<OpenSessionViewPayload>
    {
    }

    /// <summary>
    /// Asks the shell to show a module view, creating it when needed.
    /// </summary>
    public class ActivateModule : CompositePresentationEvent<ModuleActionParameters>
    {
    }

    /// <summary>
    /// Asks the shell to close a module view.
    /// </summary>
    public class CloseModule : CompositePresentationEvent<ModuleActionParameters>
    {
    }

    /// <summary>
    /// Asks the shell to change a view's caption, tooltip or icon.
    /// </summary>
    public class RenameView : CompositePresentationEvent<ModuleActionParameters>
    {
    }

    /// <summary>
    /// Hands the shell the ribbon categories of the selected item; an empty list clears them.
    /// </summary>
    public class SetToRibbon : CompositePresentationEvent<List<CategoryModel>>
    {
    }

    /// <summary>
    /// Shows a message to the user.
    /// </summary>
    public class SendMessage : CompositePresentationEvent<SendMessagePayload>
    {
    }

    /// <summary>
    /// Shows a text in the shell's status bar.
    /// </summary>
    public class StatusBarMessage : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Asks the result grids to restore their saved layout (the payload is not used).
    /// </summary>
    public class RestoreResultGridLayout : CompositePresentationEvent<object>
    {
    }

    /// <summary>
    /// What <see cref="OpenSessionView"/> opens.
    /// </summary>
    public class OpenSessionViewPayload
    {
        /// <summary>Gets or sets the session; when null, the file is read.</summary>
        public Session Session { get; set; }

        /// <summary>Gets or sets the session file.</summary>
        public string SessionFileFullPath { get; set; }

        /// <summary>Gets or sets whether the session starts running when opened.</summary>
        public bool ExecuteImmediately { get; set; }

        /// <summary>Gets or sets whether the file's session is executing or executed (for its icon).</summary>
        public bool IsExecutingOrExecuted { get; set; }

        /// <summary>Gets or sets whether the file's session is signed (for its icon).</summary>
        public bool IsSigned { get; set; }
    }

    /// <summary>
    /// Identifies a module view and what the shell shows for it.
    /// </summary>
    public class ModuleActionParameters
    {
        /// <summary>Gets or sets the module id.</summary>
        public string ModuleId { get; set; }

        /// <summary>Gets or sets the view id.</summary>
        public Guid ViewId { get; set; }

        /// <summary>Gets or sets the tab caption.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the tab tooltip.</summary>
        public string Info { get; set; }

        /// <summary>Gets or sets the tab icon's pack URI.</summary>
        public string ImageSrc { get; set; }

        /// <summary>Gets or sets the arguments of the module's view action.</summary>
        public object[] Parameters { get; set; }
    }

    /// <summary>
    /// A message for the user.
    /// </summary>
    public class SendMessagePayload
    {
        /// <summary>
        /// The kind of a message.
        /// </summary>
        public enum MessageType
        {
            /// <summary>Information.</summary>
            Information,

            /// <summary>Notification.</summary>
            Notification,

            /// <summary>Success.</summary>
            Success,

            /// <summary>Exclamation.</summary>
            Exclamation,

            /// <summary>Error.</summary>
            Error
        }

        /// <summary>Gets or sets the caption.</summary>
        public string Caption { get; set; }

        /// <summary>Gets or sets the text.</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets the kind.</summary>
        public MessageType SendMessageType { get; set; }

        /// <summary>Gets or sets whether the message is shown in a pop-up.</summary>
        public bool IsPopUp { get; set; }
    }
}
