namespace Dratavo.TechService.Mods.Files.Integrity
{
    /// <summary>
    /// UnknownError is 0, so an unset status reads as an error rather than Verified.
    /// </summary>
    public enum VerificationStatus
    {
        UnknownError = 0,
        Verified = 1,
        MissingHashes = 2,
        FileNotFound = 3,
        IntegrityCheckFailed = 4
    }
}
