/*
 * Carries the result of a modpack install on a game instance: the instance, an install code and an
 * optional failure message.
 */
using System;
using Dratavo.Games.Minecraft.DesktopService;

namespace Dratavo.Games.Minecraft.Events {
    public class ModpackInstallCompletedEventArgs : EventArgs {

        /// <summary>
        /// If the caller omits the code, it is GeneralFailure, so a success must pass Success
        /// explicitly.
        /// </summary>
        public ModpackInstallCompletedEventArgs(MinecraftGameInstance instance, ModpackInstallCode code = Events.ModpackInstallCode.GeneralFailure, string failureMessage = null) {
            ModpackInstallCode = code;
            InstallFailureMessage = failureMessage;
            MinecraftGameInstance = instance;
        }

        public MinecraftGameInstance MinecraftGameInstance {
            get; private set;
        }

        /// <summary>
        /// This property is nullable and publicly settable; it is null only if something assigns
        /// null after construction.
        /// </summary>
        public ModpackInstallCode? ModpackInstallCode {
            get; set;
        }

        public string InstallFailureMessage {
            get; set;
        }
    }

}
