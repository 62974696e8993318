/*
 * Outcome codes for detecting a game instance, with zero meaning Successful.
 */
namespace Dratavo.Radium.Addons.Enumerations
{
    public enum DetectGameInstanceStatus
    {
        Successful = 0,
        DirectoryNotFound = 1,
        GameNotFound = 2,
        AlreadyExists = 3,
        Failed = 4
    }
}
