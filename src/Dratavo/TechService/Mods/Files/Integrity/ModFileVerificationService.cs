/*
 * Decides whether a file on disk matches the hashes in its mod file metadata and returns a
 * VerificationStatus. VerifyFile first rejects metadata without usable hashes, then checks that
 * the file exists through the file system service. It then compares SHA1 and, failing that, MD5,
 * both computed by the same service, against the expected values. Errors while hashing are logged
 * and count as a mismatch. ModFilePathFinder reuses a file from another instance only when this
 * returns Valid.
 */
using System;
using System.IO;
using System.Linq;

using Dratavo.Domain.Mods.Files;
using Dratavo.Domain.Mods.Files.Integrity;
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;

namespace Dratavo.TechService.Mods.Files.Integrity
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

        /// <summary>
        /// Checks if the file has been corrupted/damaged or is missing resources by comparing file hash checks.
        /// </summary>
        /// <param name="filePath">The file path of the file saved on disk</param>
        /// <param name="modFile">The modFile metadata that was requested</param>
        /// <returns>Valid if the file is intact, otherwise the reason it could not be verified.</returns>
        public VerificationStatus VerifyFile(string filePath, ModFile modFile)
        {
            // The hash check comes before the existence check, so a missing file whose metadata
            // has no hashes reports UnableToVerify rather than FileDoesNotExist.
            if (HasMissingHashes(modFile))
            {
                return VerificationStatus.UnableToVerify;
            }

            if (!DoesFileExist(filePath))
            {
                return VerificationStatus.FileDoesNotExist;
            }

            return IsIntegrityVerified(filePath, modFile) ? VerificationStatus.Valid : VerificationStatus.Corrupted;
        }

        /// <summary>
        /// True when the hash array is null or empty, or when every entry is null or has a null,
        /// empty or whitespace value; one usable hash is enough to go on.
        /// </summary>
        private bool HasMissingHashes(ModFile modFile)
        {
            return modFile.Hashes == null || modFile.Hashes.Length == 0 ||
                modFile.Hashes.All(hash => string.IsNullOrWhiteSpace(hash?.Value));
        }

        private bool DoesFileExist(string filePath)
        {
            if (!_fileSystemService.FileExists(filePath))
            {
                _logger.Warn("Could not verify file Hash. File was not found at " + filePath);
                return false;
            }

            return true;
        }

        private bool IsIntegrityVerified(string filePath, ModFile modFile)
        {
            // Verify the file using the SHA1 hash, and then if that fails, check the MD5 hash.
            var hashesToVerify = new[] { FileHashType.SHA1, FileHashType.MD5 };

            // Either hash type matching is enough; SHA1 is tried first, so MD5 is only computed
            // when the SHA1 check returns false.
            foreach (var fileHashType  in hashesToVerify)
            {
                if (IsFileHashMatching(filePath, modFile, fileHashType))
                {
                    _logger.Debug($"File integrity was verified using {fileHashType} hash.");

                    return true;
                }
            }

            return false;
        }

        private bool IsFileHashMatching(string filePath, ModFile modFile, FileHashType hashType)
        {
            try
            {
                // Any exception here, including NotSupportedException from GetFileHash or an error
                // reading the file, is logged and treated as a mismatch, so the next hash type
                // still gets tried.
                var expectedFileHash = modFile?.GetFileHash(hashType);

                // A missing hash of this type, for example metadata with only MD5, is logged at
                // debug level; a present hash with a blank value is logged as a warning below.
                if (expectedFileHash == default)
                {
                    _logger.Debug(
                        $"Unable to verify file {filePath} integrity using {hashType} hash." +
                        $" Expected file hash is unavailable.");

                    return false;
                }

                if (string.IsNullOrWhiteSpace(expectedFileHash?.Value))
                {
                    _logger.Warn(
                        $"Unable to verify file {filePath} integrity using {hashType} hash." +
                        $" Expected file hash string is invalid.");

                    return false;
                }

                var actualFileHashValue = GetFileHash(filePath, hashType);

                // Plain string equality, so the case and format of the expected value must match
                // what the file system service returns.
                return expectedFileHash.Value == actualFileHashValue;
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to verify file {filePath} integrity using {hashType}. Error: {e.Message}");
                return false;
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
                    throw new NotSupportedException($"Unsupported hash type {fileHashType}");
            }
        }
    }
}
