/*
 * Release channel of a project file; None has value 0, so it is also the default.
 */
namespace Dratavo.Domain.Mods.Files
{
    public enum ProjectFileReleaseType
    {
        None = 0,
        Release = 1,
        Beta = 2,
        Alpha = 3,
    }
}
