/*
 * Carries the payload published when Minecraft instances change: the reason, the GUIDs affected,
 * and an optional Info text that the constructor leaves unset.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Games.Minecraft.DesktopService.Models
{
    public class MinecraftInstancesChangedEventArgs: DesktopPubSubArgs
    {
        public MinecraftInstancesChangedReason Reason { get; set; }
        public string[] Guids { get; set; }

        public string Info { get; set; }

        /// <summary>
        /// With params, a caller that passes no GUIDs gets an empty Guids array.
        /// </summary>
        public MinecraftInstancesChangedEventArgs(MinecraftInstancesChangedReason reason, params string[] guids)
        {
            Reason = reason;
            Guids = guids;
        }
    }
}
