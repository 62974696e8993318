/*
 * Reports launcher install progress as a reason plus a token model that is built from the raw
 * install token.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Extensions;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Games.Minecraft.DesktopService.Models {
    public class MinecraftLauncherInstallProgressEventArgs : DesktopPubSubArgs {
        public InstallTaskProgressReason Reason { get; private set; }
        public InstallTokenModel Token { get; private set; }

        public MinecraftLauncherInstallProgressEventArgs(InstallTaskProgressReason reason, InstallToken token) {
            Reason = reason;
            // The raw InstallToken is converted with ToInstallTokenModel when the args are built,
            // and only the result is kept.
            Token = token.ToInstallTokenModel();
        }
    }
}
