namespace Dratavo.Games.Minecraft.Events
{
    /// <summary>
    /// Numbering starts at 1, so a default of 0 matches no named code.
    /// </summary>
    public enum ModpackImportCode
    {
        CannotCreateGameInstance = 1,
        InvalidImportFile = 2,
        UnsupportedImportModloader = 3,
        FailedDownloadingForgeModloader = 4,
        NotEnoughSpaceOnTheDisk = 5,
        MissingDependencyFiles = 6,
        GeneralFailure = 99,
        Success = 100,
    }
}
