/*
 * Reports the end of a launcher install operation with its completion reason, message, install
 * code and operation id. All four are set once in the constructor, and each has a private setter.
 */
using Dratavo.Domain.Projects.Operation;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Games.Minecraft.DesktopService.Models {
    public class MinecraftLauncherInstallCompletedEventArgs : DesktopPubSubArgs {
        public OperationCompletionReason Reason { get; private set; }
        public MinecraftInstallCode Code { get; private set; }
        public string Message { get; private set; }
        public string OperationId { get; private set; }

        /// <summary>
        /// The parameter order is reason, message, code, operation id, which differs from the order
        /// of the properties.
        /// </summary>
        public MinecraftLauncherInstallCompletedEventArgs(OperationCompletionReason reason, string message, MinecraftInstallCode code, string operationId) {
            Reason = reason;
            Message = message;
            Code = code;
            OperationId = operationId;
        }
    }
}
