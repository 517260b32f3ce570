namespace Brimerel.MIP.UI.Shell
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.Client;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// The host's part of starting the module: its services, exported to a MEF container over the module assembly,
    /// the composed module, and opening a session file. The window (<see cref="MainWindow"/>) shows what the module publishes.
    /// </summary>
    public class ShellHost : IDisposable
    {
        #region Fields

        private CompositionContainer container;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates the host's services from the settings: the event aggregator, the log, the configured user's rights and
        /// sign-in, and the facade factory that hands the module the rest of the system.
        /// </summary>
        public ShellHost(ShellSettings settings)
        {
            this.ApplicationVersion = settings.ApplicationVersion;
            this.EventAggregator = new EventAggregator();
            this.Log = new FileLog(settings.LogFile);
            this.Authorization = new ConfiguredAuthorization(settings.User, settings.Rights);
            this.LoginFacade = new ConfiguredLoginFacade(settings.User, settings.Password);
            this.FacadeFactory = new FacadeFactory(this.LoginFacade, this.Authorization);
        }

        #endregion Constructor

        #region Exports

        /// <summary>Gets the event aggregator shared by the shell and the module.</summary>
        [Export(typeof(IEventAggregator))]
        public IEventAggregator EventAggregator { get; private set; }

        /// <summary>Gets the facade factory.</summary>
        [Export(typeof(IFacadeFactory))]
        public IFacadeFactory FacadeFactory { get; private set; }

        /// <summary>Gets the log.</summary>
        [Export(typeof(ILog))]
        public ILog Log { get; private set; }

        /// <summary>Gets the edition the module runs as.</summary>
        [Export(typeof(ApplicationVersion))]
        public ApplicationVersion ApplicationVersion { get; private set; }

        /// <summary>Gets the configured user's rights.</summary>
        [Export(typeof(IAuthorization))]
        public IAuthorization Authorization { get; private set; }

        #endregion Exports

        #region Properties

        /// <summary>Gets the sign-in stand-in that the facade factory hands out.</summary>
        public ILoginFacade LoginFacade { get; private set; }

        /// <summary>Gets the composed module, or null before <see cref="Start"/>.</summary>
        public ModuleBase Module { get; private set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Composes the module from its assembly with the host's exports and calls its <see cref="ModuleBase.Initialize"/>.
        /// </summary>
        public ModuleBase Start()
        {
            this.container = new CompositionContainer(new AssemblyCatalog(typeof(SessionModule.SessionModule).Assembly));
            this.container.ComposeParts(this);
            this.Module = this.container.GetExportedValue<SessionModule.SessionModule>();
            this.Module.Initialize();
            this.Log.Write(LogLevel.Debug, "Module composed and initialized: " + this.Module.Name, null, typeof(ShellHost).Name);
            return this.Module;
        }

        /// <summary>
        /// Asks the module to open the session file; it answers with <see cref="ActivateModule"/> (or a message when the file is open already).
        /// </summary>
        public void Open(string path)
        {
            this.EventAggregator.GetEvent<OpenSessionView>().Publish(new OpenSessionViewPayload { SessionFileFullPath = path });
        }

        /// <summary>
        /// Releases the container and the module.
        /// </summary>
        public void Dispose()
        {
            if (this.container != null)
            {
                this.container.Dispose();
                this.container = null;
            }
        }

        #endregion Public methods
    }
}
