/*
 * Plain settable holder for whether the game is installed and for its two root folders.
 */
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Games.Minecraft.DesktopService.Models
{
    public class MinecraftInstallState
    {
        public bool IsInstalled { get; set; }
        public string MinecraftRoot { get; set; }
        public string InstanceRoot { get; set; }
    }
}
