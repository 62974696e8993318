/*
 * Carries the outcome of importing a game instance: the instance, an import code and an optional
 * failure message.
 */
using System;
using Dratavo.Games.Minecraft.DesktopService;

namespace Dratavo.Games.Minecraft.Events {
    public class MinecraftInstanceImportCompletedEventArgs : EventArgs {

        /// <summary>
        /// If the caller omits the code, it is GeneralFailure, so a successful import must pass
        /// Success explicitly.
        /// </summary>
        public MinecraftInstanceImportCompletedEventArgs(MinecraftGameInstance instance, ModpackImportCode code = Events.ModpackImportCode.GeneralFailure, string failureMessage = null)
        {
            ModpackImportCode = code;
            ImportFailureMessage = failureMessage;
            MinecraftGameInstance = instance;
        }

        public MinecraftGameInstance MinecraftGameInstance {
            get; private set;
        }

        /// <summary>
        /// This property is nullable and publicly settable. Since the constructor always sets it, a
        /// null value can only come from a later assignment.
        /// </summary>
        public ModpackImportCode? ModpackImportCode {
            get; set;
        }

        public string ImportFailureMessage {
            get; set;
        }
    }
}
