using System.Reflection;

namespace Dratavo.Radium.Minecraft.Launcher.Profiles
{
    /// <summary>
    /// An enumeration representing if a release is a snapshot, release, or old release
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum AllowedReleaseType
    {
        /// <summary>
        /// Member names are kept unrenamed by the attribute, so their lowercase spelling must match
        /// the text they map to.
        /// </summary>
        snapshot,
        release,
        old_beta,
        old_alpha
    }
}
