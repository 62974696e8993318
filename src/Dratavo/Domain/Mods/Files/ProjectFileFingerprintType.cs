/*
 * Kinds of item a project file fingerprint refers to, numbered 1 to 5.
 */
namespace Dratavo.Domain.Mods.Files
{
    public enum ProjectFileFingerprintType
    {
        Package = 1,
        Module = 2,
        MainModule = 3,
        File = 4,
        ReferencedFile = 5
    }
}
