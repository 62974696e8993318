/*
 * Carries one progress update for an install task: why it fired, which game instance it concerns,
 * and a snapshot of the task's token, all fixed at construction.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class GameInstanceTaskProgressEventArgs : EventArgs, IDesktopAdapterModel
    {
        public InstallTaskProgressReason Reason { get; private set; }
        public Guid GameInstanceID { get; private set; }
        public InstallTokenInfo Token { get; private set; }

        public GameInstanceTaskProgressEventArgs(InstallTaskProgressReason reason, Guid gameInstanceID, InstallTokenInfo token)
        {
            this.Reason = reason;
            this.GameInstanceID = gameInstanceID;
            this.Token = token;
        }
    }
}
