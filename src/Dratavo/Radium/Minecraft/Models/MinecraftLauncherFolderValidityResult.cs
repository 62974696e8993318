/*
 * Immutable pair of a folder check code and optional detail text, such as the offending path or
 * character; Info stays null when omitted.
 */
namespace Dratavo.Radium.Minecraft.Models
{
    public class MinecraftLauncherFolderValidityResult
    {
        public MinecraftLauncherFolderValidityCode Code { get; private set; }
        public string Info { get; private set; }

        public MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode code, string info = null)
        {
            Code = code;
            Info = info;
        }
    }
}
