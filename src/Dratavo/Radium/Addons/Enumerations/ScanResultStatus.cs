/*
 * Outcome codes for a directory scan, numbered from one, so zero matches no member.
 */
namespace Dratavo.Radium.Addons.Enumerations
{
    public enum ScanResultStatus
    {
        Success = 1,
        DirectoryNotFound = 2,
        EmptyDirectory = 3,
        SecurityException = 4,
        UnknownException = 5
    }
}
