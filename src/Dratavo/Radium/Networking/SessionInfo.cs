/*
 * Holds a user's session fields as plain settable properties with no logic of their own, ready to
 * be filled from or written to JSON.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Networking
{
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
