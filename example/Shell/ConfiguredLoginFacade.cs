// Stand-in for the sign-in service (ILoginFacade), which these machines lack: it accepts the one user and password
// configured in App.config.
namespace Brimerel.MIP.UI.Shell
{
    using System;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Security;

    /// <summary>
    /// Checks a user name and password against the configured user.
    /// </summary>
    public class ConfiguredLoginFacade : ILoginFacade
    {
        private readonly User user;

        private readonly string password;

        /// <summary>
        /// Creates the sign-in for the user and its password.
        /// </summary>
        public ConfiguredLoginFacade(User user, string password)
        {
            this.user = user;
            this.password = password;
        }

        /// <summary>
        /// Returns the configured user when the name (in any case) and the password match it; otherwise null.
        /// </summary>
        public User Authenticate(string userName, string password)
        {
            var nameMatches = string.Equals(userName, this.user.Name, StringComparison.OrdinalIgnoreCase);
            return nameMatches && string.Equals(password, this.password, StringComparison.Ordinal) ? this.user : null;
        }
    }
}
