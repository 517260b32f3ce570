namespace Brimerel.MIP.UI.Shell
{
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Platform.Domain.Security;

    /// <summary>
    /// The rights of the one user configured in App.config: the signed-in user and the activities listed for it.
    /// </summary>
    public class ConfiguredAuthorization : IAuthorization
    {
        private readonly User user;

        private readonly HashSet<Activity> rights;

        /// <summary>
        /// Creates the rights of the user.
        /// </summary>
        public ConfiguredAuthorization(User user, IEnumerable<Activity> rights)
        {
            this.user = user;
            this.rights = new HashSet<Activity>(rights);
        }

        /// <summary>Returns the configured user.</summary>
        public User GetCurrentUser()
        {
            return this.user;
        }

        /// <summary>Returns whether every one of the activities is listed for the user.</summary>
        public bool HasRightsForAll(params Activity[] activities)
        {
            return activities.All(this.rights.Contains);
        }

        /// <summary>Returns whether one of the activities is listed for the user.</summary>
        public bool HasRightsForAny(params Activity[] activities)
        {
            return activities.Any(this.rights.Contains);
        }
    }
}
