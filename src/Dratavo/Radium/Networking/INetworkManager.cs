namespace Dratavo.Radium.Networking
{
    /// <summary>
    /// Only going offline is exposed; this interface has no call to reconnect.
    /// </summary>
    public interface INetworkManager
    {
        /// <summary>
        /// GoOffline puts the client into offline mode.
        /// </summary>
        void GoOffline();
    }
}
