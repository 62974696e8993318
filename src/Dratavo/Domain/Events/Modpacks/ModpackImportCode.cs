/*
 * Modpack import outcome codes with explicit values, GeneralFailure 99 and Success 100.
 */
namespace Dratavo.Domain.Events.Modpacks
{
    public enum ModpackImportCode
    {
        CannotCreateModpackInstance = 1,
        InvalidImportFile = 2,
        NotEnoughSpaceOnTheDisk = 3,
        GeneralFailure = 99,
        Success = 100
    }
}
