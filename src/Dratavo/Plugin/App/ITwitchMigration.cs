/*
 * Contract for running a migration with an override flag and reading Minecraft settings.
 */
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;

namespace Dratavo.Plugin.App
{
    public interface ITwitchMigration
    {
        void Migrate(bool overrideExisting);
        MinecraftSettings GetMinecraftSettings();
    }
}
