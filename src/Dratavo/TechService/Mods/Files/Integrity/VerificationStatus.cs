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
        IntegrityCheckFailed = 4,
        // Statuses that the mod file verification service (Dratavo.TechService Mods) and its callers (Dratavo.Radium) use.
        Valid = 5,
        UnableToVerify = 6,
        FileDoesNotExist = 7,
        Corrupted = 8,
        Success = 9
    }
}
