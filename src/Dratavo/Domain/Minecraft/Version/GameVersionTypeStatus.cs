/*
 * Version type status codes, Normal 1 and Deleted 2; 0 matches neither.
 */
namespace Dratavo.Domain.Minecraft.Version
{
    public enum GameVersionTypeStatus
    {
        Normal = 1,
        Deleted = 2,
    }
}
