/*
 * Carries the result of an install into a directory: the directory, an install code and an
 * optional failure message.
 */
using System;
using Dratavo.Games.Minecraft.DesktopService;

namespace Dratavo.Games.Minecraft.Events {
    public class MinecraftInstallCompleteEventArgs : EventArgs {

        /// <summary>
        /// If the caller omits the code, it is GeneralFailure, so a success must pass Success
        /// explicitly.
        /// </summary>
        public MinecraftInstallCompleteEventArgs(string installDir, MinecraftInstallCode code = Events.MinecraftInstallCode.GeneralFailure, string failureMessage = null) 
        {
            MinecraftInstallCode = code;
            InstallFailureMessage = failureMessage;
            InstallDir = installDir;
        }

        public string InstallDir {
            get; private set;
        }

        /// <summary>
        /// This property is nullable and publicly settable. The constructor always gives it a
        /// value, so it is null only if something assigns null later.
        /// </summary>
        public MinecraftInstallCode? MinecraftInstallCode {
            get; set;
        }

        public string InstallFailureMessage {
            get; set;
        }
    }
}
