namespace Dratavo.Radium.Networking
{
    public interface IServiceProxy
    {
        /// <summary>
        /// Log the user in offline mode.
        /// </summary>
        void LoginUserOffline();

        /// <summary>
        /// Log out of IServiceProxy.
        /// </summary>
        void Logout(bool fromOffline = false);
    }

    /// <summary>
    /// Offline is a separate state, entered by LoginUserOffline, unlike a dropped Disconnected
    /// connection.
    /// </summary>
    public enum NetworkStatusType
    {
        Connected,
        Reconnecting,
        Disconnected,
        Offline
    }
}
