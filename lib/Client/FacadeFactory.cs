namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Brimerel.MIP.InstrumentSimulator;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// Hands out the services of the system: a session facade per session tab, the simulated reader, the settings and the host's sign-in.
    /// </summary>
    public class FacadeFactory : IFacadeFactory
    {
        #region Fields

        private readonly object sync = new object();
        private readonly ILoginFacade loginFacade;
        private readonly IAuthorization authorization;
        private readonly string dataFolder;
        private readonly SettingsFacade settingsFacade;
        private readonly SessionBrowserFacade sessionBrowserFacade = new SessionBrowserFacade();
        private readonly List<SessionFacade> sessionFacades = new List<SessionFacade>();
        private SimulatedInstrumentFacade instrumentFacade;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FacadeFactory"/> class.
        /// </summary>
        /// <param name="loginFacade">The host's sign-in service.</param>
        /// <param name="authorization">The host's rights service; it gives the user of audit trail entries.</param>
        /// <param name="dataFolder">The folder of settings, saved curves and temporary sessions; by default a folder under the user's application data.</param>
        public FacadeFactory(ILoginFacade loginFacade, IAuthorization authorization, string dataFolder = null)
        {
            this.loginFacade = loginFacade;
            this.authorization = authorization;
            this.dataFolder = string.IsNullOrEmpty(dataFolder) ? DefaultDataFolder : dataFolder;
            this.settingsFacade = new SettingsFacade(this.dataFolder);
        }

        #endregion Constructor

        #region Properties

        /// <summary>Gets the default data folder: Brimerel\MIP under the user's application data.</summary>
        public static string DefaultDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brimerel", "MIP"); }
        }

        /// <summary>Gets the data folder.</summary>
        public string DataFolder
        {
            get { return this.dataFolder; }
        }

        #endregion Properties

        #region IFacadeFactory

        /// <inheritdoc />
        public Reader.Domain.ISessionFacade GetSessionFacade(string product)
        {
            var facade = new SessionFacade(this.settingsFacade, this.authorization, this.dataFolder);
            facade.CurveSavedEvent += this.OnCurveSaved;
            lock (this.sync)
            {
                this.sessionFacades.Add(facade);
            }

            return facade;
        }

        /// <inheritdoc />
        public IExecutionFacade GetExecutionFacade(string product)
        {
            return new SimulatedExecutionFacade(this.GetSimulatedInstrumentFacade());
        }

        /// <inheritdoc />
        public ISessionBrowserFacade GetSessionBrowserFacade()
        {
            return this.sessionBrowserFacade;
        }

        /// <inheritdoc />
        public ISettingsFacade GetSettingsFacade(string product)
        {
            return this.settingsFacade;
        }

        /// <inheritdoc />
        public IInstrumentFacade GetInstrumentFacade()
        {
            return this.GetSimulatedInstrumentFacade();
        }

        /// <inheritdoc />
        public ILoginFacade GetLoginFacade()
        {
            return this.loginFacade;
        }

        /// <summary>
        /// Releases a facade handed out for one tab: a session facade is unhooked and disposed, an execution facade disposed.
        /// The shared instrument, settings and session browser facades stay.
        /// </summary>
        public void DisposeFacade(IFacade facade)
        {
            var sessionFacade = facade as SessionFacade;
            if (sessionFacade != null)
            {
                sessionFacade.CurveSavedEvent -= this.OnCurveSaved;
                lock (this.sync)
                {
                    this.sessionFacades.Remove(sessionFacade);
                }
            }

            var disposable = facade as IDisposable;
            if (disposable != null && !ReferenceEquals(facade, this.instrumentFacade) && !ReferenceEquals(facade, this.settingsFacade))
            {
                disposable.Dispose();
            }
        }

        #endregion IFacadeFactory

        #region Private methods

        private SimulatedInstrumentFacade GetSimulatedInstrumentFacade()
        {
            lock (this.sync)
            {
                if (this.instrumentFacade == null)
                {
                    this.instrumentFacade = new SimulatedInstrumentFacade();
                }

                return this.instrumentFacade;
            }
        }

        private void OnCurveSaved(object sender, GenericEvent<Curve> e)
        {
            // The other tabs learn of the saved curve, so their curve lists show it.
            List<SessionFacade> others;
            lock (this.sync)
            {
                others = this.sessionFacades.FindAll(f => !ReferenceEquals(f, sender));
            }

            others.ForEach(f => f.OnCurvesUpdated(e.Result));
        }

        #endregion Private methods
    }
}
