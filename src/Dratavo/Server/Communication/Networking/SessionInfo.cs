/*
 * Plain data for a login result. ServiceProxy copies every field except EmailAddress into its own
 * state on login, and takes Username only when it is not null.
 */
namespace Dratavo.Server.Communication.Networking
{
    /// <summary>
    /// Information about a session with the service.
    /// </summary>
    public class SessionInfo
    {
        public int UserID { get; set; }

        public string Username { get; set; }

        public string SessionID { get; set; }

        public int SubscriptionToken { get; set; }

        public string Token { get; set; }

        public string EmailAddress { get; set; }

        public bool IsMerged { get; set; }
    }
}
