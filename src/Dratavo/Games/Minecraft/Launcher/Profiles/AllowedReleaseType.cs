/*
 * Names the four release kinds, from releases and snapshots to old alpha.
 */
using System.Reflection;

namespace Dratavo.Games.Minecraft.Launcher.Profiles
{
    [Obfuscation(ApplyToMembers = true)]
    public enum AllowedReleaseType
    {
        snapshot,
        release,
        old_beta,
        old_alpha
    }
}
