/*
 * Describes how a task on one game instance ended, for the desktop pub/sub channel it derives
 * from. It carries the completion reason, a message, the instance guid and object, an error reason
 * and an optional name.
 */
using Dratavo.Domain.Projects.Operation;
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Games.Minecraft.Events;

namespace Dratavo.Games.Minecraft.DesktopService.Models {
    public class MinecraftInstanceTaskCompletedEventArgs : DesktopPubSubArgs {

        public OperationCompletionReason Reason { get; set; }
        public string Message { get; set; }
        public string MinecraftInstanceGuid { get; set; }
        /// <summary>
        /// GameInstance is the only get-only property here; any holder of the args can change the
        /// other properties after construction.
        /// </summary>
        public MinecraftGameInstance GameInstance { get; }
        public OperationErrorReason ErrorReason { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// When the caller omits them, ErrorReason is General and Name is null, so a successful
        /// completion built without them still carries General.
        /// </summary>
        public MinecraftInstanceTaskCompletedEventArgs(OperationCompletionReason reason, string message, string minecraftInstanceGuid, MinecraftGameInstance minecraftGameInstance, OperationErrorReason errorReason = OperationErrorReason.General, string name = null) {
            Reason = reason;
            Message = message;
            MinecraftInstanceGuid = minecraftInstanceGuid;
            GameInstance = minecraftGameInstance;
            ErrorReason = errorReason;
            Name = name;
        }
    }
}
