namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Brimerel.MIP.Platform.Domain;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// The edition of the application the shell runs as.
    /// </summary>
    public enum ApplicationVersion
    {
        /// <summary>The standard edition.</summary>
        Core,

        /// <summary>The edition with data-integrity features (signatures, audit trail).</summary>
        Dde
    }

    /// <summary>
    /// Base of the modules the shell loads: identity, host services and the callbacks the shell uses.
    /// </summary>
    public abstract class ModuleBase
    {
        /// <summary>
        /// Creates the module with the host's services.
        /// </summary>
        protected ModuleBase(string name, string moduleId, IEventAggregator eventAggregator, ILog log, ApplicationVersion applicationVersion, IAuthorization authorization)
        {
            this.Name = name;
            this.ModuleId = moduleId;
            this.EventAggregator = eventAggregator;
            this.Log = log;
            this.ApplicationVersion = applicationVersion;
            this.Authorization = authorization;
            this.ModuleInfo = new ModuleInfo(name, moduleId);
        }

        /// <summary>Gets the module's name.</summary>
        public string Name { get; private set; }

        /// <summary>Gets the module's id.</summary>
        public string ModuleId { get; private set; }

        /// <summary>Gets the event aggregator shared with the shell.</summary>
        public IEventAggregator EventAggregator { get; private set; }

        /// <summary>Gets the log.</summary>
        public ILog Log { get; private set; }

        /// <summary>Gets the edition of the application.</summary>
        public ApplicationVersion ApplicationVersion { get; private set; }

        /// <summary>Gets the user's rights.</summary>
        public IAuthorization Authorization { get; private set; }

        /// <summary>Gets what the shell needs to show the module's views.</summary>
        public ModuleInfo ModuleInfo { get; private set; }

        /// <summary>Called by the shell after composition; the module subscribes to the shell's events here.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>Whether the module's views may be closed now.</summary>
        public virtual bool CanClose()
        {
            return true;
        }
    }

    /// <summary>
    /// A module's callbacks and icon, registered with the shell.
    /// </summary>
    public class ModuleInfo
    {
        /// <summary>Creates the information of a module.</summary>
        public ModuleInfo(string name, string moduleId)
        {
            this.Name = name;
            this.ModuleId = moduleId;
        }

        /// <summary>Gets the module's name.</summary>
        public string Name { get; private set; }

        /// <summary>Gets the module's id.</summary>
        public string ModuleId { get; private set; }

        /// <summary>Gets or sets the pack URI of the module's icon.</summary>
        public string ImageSource { get; set; }

        /// <summary>Gets the callback that builds a view from ModuleActionParameters.Parameters (session, view id, execute).</summary>
        public Func<Session, Guid, bool, UserControl> ViewAction { get; private set; }

        /// <summary>Gets the callback that builds views ahead of use.</summary>
        public Func<IEnumerable<UserControl>> PreLoadAction { get; private set; }

        /// <summary>Gets the callback that closes a view; false keeps it open.</summary>
        public Func<Guid, bool> CloseAction { get; private set; }

        /// <summary>Registers the view callback.</summary>
        public void SetAction(Func<Session, Guid, bool, UserControl> action)
        {
            this.ViewAction = action;
        }

        /// <summary>Registers the preload callback.</summary>
        public void SetPreLoadAction(Func<IEnumerable<UserControl>> action)
        {
            this.PreLoadAction = action;
        }

        /// <summary>Registers the close callback.</summary>
        public void SetCloseAction(Func<Guid, bool> action)
        {
            this.CloseAction = action;
        }
    }
}
