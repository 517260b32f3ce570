namespace Brimerel.MIP.UI.Shell
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Security;
    using Brimerel.MIP.UI.App.WpfUI.Common;

    /// <summary>
    /// What the example reads from its App.config: the edition, the one configured user with its password and rights, and the log file.
    /// </summary>
    public class ShellSettings
    {
        #region Properties

        /// <summary>Gets the edition the module runs as.</summary>
        public ApplicationVersion ApplicationVersion { get; private set; }

        /// <summary>Gets the configured user.</summary>
        public User User { get; private set; }

        /// <summary>Gets the configured user's password.</summary>
        public string Password { get; private set; }

        /// <summary>Gets what the configured user may do.</summary>
        public IList<Activity> Rights { get; private set; }

        /// <summary>Gets the full path of the log file.</summary>
        public string LogFile { get; private set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Reads the settings from the configuration file of the example's executable (Shell.exe.config).
        /// </summary>
        public static ShellSettings Read()
        {
            var location = typeof(ShellSettings).Assembly.Location;
            var settings = ConfigurationManager.OpenExeConfiguration(location).AppSettings.Settings;
            Func<string, string> value = key => settings[key] != null ? settings[key].Value : string.Empty;
            var folder = Path.GetDirectoryName(location);
            var id = Guid.Parse(value("UserId"));

            return new ShellSettings
            {
                ApplicationVersion = (ApplicationVersion)Enum.Parse(typeof(ApplicationVersion), value("ApplicationVersion"), true),
                User = new User
                {
                    Id = id,
                    Name = value("UserName"),
                    DomainName = Environment.MachineName,
                    Sid = id.ToString(),

                    // Signatures and audit trail entries are made with this machine's key, so the user's key is that key.
                    PublicKey = CryptoProvider.GetPublicMachineKey()
                },
                Password = value("UserPassword"),
                Rights = value("UserRights")
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(name => (Activity)Enum.Parse(typeof(Activity), name.Trim(), true))
                    .ToList(),
                LogFile = Path.Combine(folder, value("LogFile"))
            };
        }

        #endregion Public methods
    }
}
