/*
 * Reports one progress step of a task on a game instance. It carries the progress reason, the
 * instance guid and object, an install token model, and optionally the project operation context.
 */
using Dratavo.Domain.Projects.Operation;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Games.Minecraft.DesktopService.Models {
    public class MinecraftInstanceTaskProgressChangedEventArgs : DesktopPubSubArgs {
        public InstallTaskProgressReason Reason { get; private set; }
        public string GameInstanceGuid { get; private set; }
        /// <summary>
        /// GameInstance and Request are get-only; the other properties have private setters, so all
        /// five are fixed once the constructor returns.
        /// </summary>
        public MinecraftGameInstance GameInstance { get; }
        public InstallTokenModel Token { get; private set; }
        public ProjectOperationContext Request { get; }

        /// <summary>
        /// The constructor stores every value as passed, with no null checks. Request is null when
        /// the caller supplies no operation context.
        /// </summary>
        public MinecraftInstanceTaskProgressChangedEventArgs(InstallTaskProgressReason reason, string gameInstanceGuid, MinecraftGameInstance minecraftGameInstance, InstallTokenModel token, ProjectOperationContext request = null) {
            Reason = reason;
            GameInstanceGuid = gameInstanceGuid;
            GameInstance = minecraftGameInstance;
            Token = token;
            Request = request;
        }
    }
}
