/*
 * Status of a game version: Approved, Deleted or New.
 */
namespace Dratavo.Domain.Minecraft.Version
{
    public enum GameVersionStatus
    {
        Approved = 1,
        Deleted = 2,
        New = 3
    }
}
