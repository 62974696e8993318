/*
 * Bundles an install-progress reason, a game number and an install token into one event payload;
 * the private setters mean the constructor fills each value once.
 */
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    /// <summary>
    /// Contains data regarding a new addon database callsite retrieval.
    /// </summary>
    public class AddonDatabaseProgressChangedEventArgs : System.EventArgs, IDesktopAdapterModel
    {
        public InstallTaskProgressReason Reason { get; private set; }
        public int GameID { get; private set; }
        public InstallTokenInfo Token { get; private set; }

        /// <summary>
        /// Stores each argument as given, with no checks, so a null token stays null.
        /// </summary>
        public AddonDatabaseProgressChangedEventArgs (
            InstallTaskProgressReason reason,
            int gameID,
            InstallTokenInfo token)
        {
            this.Reason = reason;
            this.GameID = gameID;
            this.Token = token;
        }
    }
}
