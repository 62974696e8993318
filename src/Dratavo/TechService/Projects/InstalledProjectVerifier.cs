/*
 * Decides whether a project file is already present and intact in an install folder. It looks for
 * the file by name, or with a ".disabled" suffix, and passes whichever exists to the verification
 * service. Only a Verified status returns true. Every other outcome returns false, so the file is
 * downloaded again: a missing file, missing hashes, any other status, or an exception.
 */
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Logging;
using System;
using System.IO;

namespace Dratavo.TechService.Projects
{
    public class InstalledProjectVerifier : IInstalledProjectVerifier
    {
        private readonly IModFileVerificationService _modFileVerificationService;
        private readonly ILogger _logger;

        public InstalledProjectVerifier(IModFileVerificationService modFileVerificationService,
                                        ILogger logger)
        {
            _modFileVerificationService = modFileVerificationService;
            _logger = logger;
        }

        public bool IsProjectFileAlreadyInstalled(string installFolderPath, ProjectFile projectFile)
        {
            // A null file or an empty file name counts as not installed, and nothing is logged.
            if (projectFile == null || string.IsNullOrEmpty(projectFile.FileName))
                return false;

            try
            {
                // The hashes are built inside the try block, so an exception from constructing
                // them also leads to false.
                FileHashes fileHashes = new FileHashes(projectFile.Hashes);
                
                // Check both enabled and disabled files
                string filePath = Path.Combine(installFolderPath, projectFile.FileName);
                // For example, "foo.jar" is also looked for as "foo.jar.disabled".
                string disabledFilePath = filePath + ".disabled";
                
                // Prefer enabled version if both exist, otherwise use what exists
                string actualFilePath = File.Exists(filePath) ? filePath : 
                                       File.Exists(disabledFilePath) ? disabledFilePath : null;
                
                if (actualFilePath == null)
                    return false;
                    
                VerificationStatus verificationStatus = _modFileVerificationService.VerifyFile(actualFilePath, fileHashes);

                if (verificationStatus == VerificationStatus.Verified)
                {
                    _logger.Info($"Mod already installed and verified: {Path.GetFileName(actualFilePath)} (Project: {projectFile.ProjectId}, File: {projectFile.Id})");
                    return true;
                }
                else if (verificationStatus == VerificationStatus.CouldNotVerifyMissingHash)
                {
                    // Can't verify locally - will need to re-download
                    _logger.Warn($"Cannot verify mod {projectFile.FileName} - missing hashes, will re-download");
                    // A file with no usable hash cannot be confirmed as identical, so it is
                    // treated as not installed.
                    return false;
                }
                else
                {
                    // Hash mismatch or other verification issues - need to re-download
                    _logger.Info($"Mod file exists but hash mismatch: {Path.GetFileName(actualFilePath)}, will re-download");
                    // This branch also receives NotVerified, CouldNotVerifyHashUnavailable and
                    // Failed statuses, not only hash mismatches.
                    return false;
                }
            }
            catch (Exception e)
            {
                // projectFile is non-null here, because a null value returned before the try
                // block.
                _logger.Error(e, $"Error verifying installed mod {projectFile.FileName}");
                // On error, assume not installed and re-download to be safe
                return false;
            }
        }
    }
}
