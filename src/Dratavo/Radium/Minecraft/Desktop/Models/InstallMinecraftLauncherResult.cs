/*
 * Holds the fixed outcome of installing the launcher: a result code and a message, both set only
 * through the constructor.
 */
namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    public class InstallMinecraftLauncherResult
    {
        public InstallMinecraftLauncherResultCode Result { get; private set; }

        public string Message { get; private set; }

        public InstallMinecraftLauncherResult(InstallMinecraftLauncherResultCode result, string message)
        {
            Result = result;
            Message = message;
        }
    }
}
