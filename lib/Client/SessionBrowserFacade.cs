namespace Brimerel.MIP.UI.Client
{
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// The session browser service. The module keeps it with a session tab and calls nothing on it.
    /// </summary>
    public class SessionBrowserFacade : ISessionBrowserFacade
    {
    }
}
