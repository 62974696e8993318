namespace Dratavo.Domain.Projects.Files.Integrity
{
    /// <summary>
    /// Possible statuses after file hash verification.
    /// </summary>
    public enum VerificationStatus
    {
        /// <summary>
        /// Zero is an unknown error, and only Verified means the file matched.
        /// </summary>
        UnknownError = 0,
        Verified = 1,
        MissingHashes = 2,
        MissingSpecificHash = 3,
        FileNotFound = 4,
        HashMismatch = 5,
        HashGenerationError = 6,
        // Statuses that the verification service (Dratavo.TechService) and the modpack tasks (Dratavo.Radium) use.
        NotVerified = 7,
        CouldNotVerifyMissingHash = 8,
        CouldNotVerifyHashUnavailable = 9,
        CouldNotVerifyHashMismatch = 10,
        Failed = 11
    }
}
