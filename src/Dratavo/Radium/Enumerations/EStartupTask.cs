using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.DesktopService.Features.Mods.Events;

namespace Dratavo.Radium.Enumerations
{
    /// <summary>
    /// EStartupTask represents an identifier used for quick access to
    /// certain startup tasks within the StartupStore.
    /// </summary>
    public enum EStartupTask
    {
        /// <summary>
        /// Represents the task to initialize the connection within the
        /// client.
        /// </summary>
        Connection,

        /// <summary>
        /// Represents the task to initialize the Game Database within the
        /// client.
        /// </summary>
        GameDatabase,

        /// <summary>
        /// Represents the task to initialize the Core within the
        /// client.
        /// </summary>
        Core,

        /// <summary>
        /// Represents the task to initialize the Plugin Manager within the
        /// client.
        /// </summary>
        Plugins
    }
}
