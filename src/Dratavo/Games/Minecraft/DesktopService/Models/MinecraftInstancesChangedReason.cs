/*
 * Lists the reasons instances changed. Numbering starts at 1, so 0 matches no member.
 */
namespace Dratavo.Games.Minecraft.DesktopService.Models
{
    public enum MinecraftInstancesChangedReason
    {
        SavedToDisk = 1,
        RemovedFromDatabase,
        UpdatedProperties,
    }
}
