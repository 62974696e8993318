/*
 * Pairs a launcher folder validity code with optional info text; both are set only through the
 * constructor.
 */
namespace Dratavo.Domain.Minecraft.Launcher
{
    public class MinecraftLauncherFolderValidityResult
    {
        public MinecraftLauncherFolderValidityCode Code { get; private set; }

        public string Info { get; private set; }

        /// <summary>
        /// Omitting info leaves Info null.
        /// </summary>
        public MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode code, string info = null)
        {
            this.Code = code;
            this.Info = info;
        }
    }
}
