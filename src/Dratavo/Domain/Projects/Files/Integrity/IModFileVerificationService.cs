namespace Dratavo.Domain.Projects.Files.Integrity
{
    /// <summary>
    /// Service responsible for verifying that an addon installation is unmodified.
    /// </summary>
    public interface IModFileVerificationService
    {
        /// <summary>
        /// Verifies the integrity of an addon file by calculating its SHA1/MD5 hashes.
        /// </summary>
        /// <param name="filePath">Path to the addon on disk.</param>
        /// <param name="fileHashes">The hashes retrieved from the service.</param>
        /// <returns>Whether or not the addon file is verifiably original and unmodified.</returns>
        VerificationStatus VerifyFile( string filePath, FileHashes fileHashes );
    }
}
