/*
 * Restriction levels on access to pre-release files; None is 1, so the default 0 is unnamed.
 */
namespace Dratavo.Domain.Mods.Files
{
    public enum ProjectRestrictProjectFileAccess
    {
        None = 1,
        Alpha = 2,
        AlphaAndBeta = 3,
    }
}
