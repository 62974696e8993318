/*
 * Release is 0; Alpha is declared before Beta, but Beta has the lower value, 1.
 */
namespace Dratavo.Domain.Settings.Minecraft
{
    public enum MinecraftPreferredReleaseOption
    {
        Release,
        Alpha = 2,
        Beta = 1,
    }
}
