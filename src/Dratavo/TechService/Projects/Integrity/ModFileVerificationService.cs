/*
 * Checks a file on disk against its expected hashes and reports a VerificationStatus. VerifyFile
 * first rejects a null or invalid hash set, then a missing file, and only then tries SHA1 and MD5
 * in that order, stopping at the first match. Each attempt reports why it could not verify: the
 * expected hash is absent or blank, the values differ, or hashing threw. When neither hash
 * matches, the status from the MD5 attempt is the one returned. The actual hash computation is
 * delegated to the file system service.
 */
using System;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Logging;
using Dratavo.Domain.IO;

namespace Dratavo.TechService.Projects.Integrity
{
    public class ModFileVerificationService : IModFileVerificationService
    {
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;

        public ModFileVerificationService(ILogger logger, IFileSystemService fileSystemService)
        {
            _logger = logger;
            _fileSystemService = fileSystemService;
        }

        public VerificationStatus VerifyFile(string filePath, FileHashes fileHashes)
        {
            // Hash checks run before the existence check, so a missing file with no hashes reports
            // CouldNotVerifyMissingHash rather than NotVerified.
            if (fileHashes == null)
                return VerificationStatus.CouldNotVerifyMissingHash;

            if (!fileHashes.HasValidHash)
                return VerificationStatus.CouldNotVerifyMissingHash;

            if (!DoesFileExist(filePath))
                return VerificationStatus.NotVerified;

            return VerifyIntegrity(filePath, fileHashes);
        }

        private bool DoesFileExist(string filePath)
        {
            if (!_fileSystemService.FileExists(filePath))
            {
                _logger.Warn($"Could not verify file Hash. File was not found at {filePath}");
                return false;
            }

            return true;
        }

        private VerificationStatus VerifyIntegrity(string filePath, FileHashes fileHashes)
        {
            // The loop always runs twice, so this initial value is always overwritten and never
            // returned.
            VerificationStatus verificationStatus = VerificationStatus.CouldNotVerifyMissingHash;

            // Verify sha1 first
            foreach (FileHashType hashType in new[] { FileHashType.SHA1, FileHashType.MD5 })
            {
                verificationStatus = VerifyFileHashMatching(filePath, fileHashes, hashType);
                if (verificationStatus == VerificationStatus.Verified)
                {
                    _logger.Debug($"File integrity was verified using {hashType} hash.");
                    return VerificationStatus.Verified;
                }
            }

            // Example: a SHA1 mismatch followed by an absent MD5 hash returns
            // CouldNotVerifyHashUnavailable, so the earlier mismatch is not reported.
            return verificationStatus;
        }

        private VerificationStatus VerifyFileHashMatching(string filePath, FileHashes fileHashes, FileHashType hashType)
        {
            FileHash fileHash = fileHashes.GetFileHash(hashType);
            if (fileHash == null)
            {
                _logger.Debug($"Unable to verify file {filePath} integrity using {hashType} hash. Expected file hash is unavailable.");
                return VerificationStatus.CouldNotVerifyHashUnavailable;
            }

            // A blank expected value is handled the same way as an absent hash.
            if (string.IsNullOrWhiteSpace(fileHash?.Value))
            {
                _logger.Warn($"Unable to verify file {filePath} integrity using {hashType} hash. Expected file hash string is invalid.");
                return VerificationStatus.CouldNotVerifyHashUnavailable;
            }

            try
            {
                string fileHashValue = GetFileHash(filePath, hashType);
                // The comparison is an exact, case-sensitive string match, so the expected value
                // must use the same format as the file system service's output.
                if (fileHash.Value == fileHashValue)
                    return VerificationStatus.Verified;
                return VerificationStatus.CouldNotVerifyHashMismatch;
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to verify file {filePath} integrity using {hashType}. Error: {e.Message}");
                // Any exception thrown while hashing becomes Failed for this hash type, and the
                // loop still goes on to try MD5.
                return VerificationStatus.Failed;
            }
        }

        private string GetFileHash(string filePath, FileHashType fileHashType)
        {
            switch (fileHashType)
            {
                case FileHashType.SHA1:
                    return _fileSystemService.GetFileSHA1Hash(filePath);
                case FileHashType.MD5:
                    return _fileSystemService.GetFileMD5Hash(filePath);
                default:
                    // VerifyIntegrity passes only SHA1 and MD5, and a throw here would be caught
                    // by the caller as Failed.
                    throw new NotSupportedException($"Unsupported hash type {fileHashType}");
            }
        }
    }
}
