using System;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Domain.Projects.Files.Fingerprint;
using Dratavo.Radium.Addons.Enumerations;

namespace Dratavo.Radium.Games.AddonScan
{
    /// <summary>
    /// Finds successful local addon scans that no server fingerprint match covers.
    /// </summary>
    public class AddonsScanService : IAddonsScanService
    {
        private readonly ILogger _logger;

        public AddonsScanService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Partial matches count as matched too, so only successful scans missing from both lists
        /// are returned.
        /// </summary>
        List<ScanResult> IAddonsScanService.GetUnmatchedScans(ConcurrentDictionary<string, ScanResult> cachedScanResults, FingerprintMatchResult result)
        {
            // Filter out the cached scans already present in a match
            return cachedScanResults.Values.Where(scanResult =>
            {
                // The result of the scan is not correct
                if (scanResult.Status != ScanResultStatus.Success)
                {
                    return false;
                }

                // Check if the cached scan result is present in exact matches
                if (IsScanResultInMatches(scanResult, result.ExactMatches))
                {
                    return false;
                }

                // Check if the cached scan result is present in the partial matches
                if (IsScanResultInMatches(scanResult, result.PartialMatches))
                {
                    return false;
                }

                return true;
            }).ToList();
        }

        /// <summary>
        /// Matches with a missing file, latest files or module list are logged and skipped instead
        /// of failing the whole check.
        /// </summary>
        private bool IsScanResultInMatches(ScanResult scanResult, List<FingerprintMatch> matches)
        {
            return matches.Exists((match) =>
            {
                if (!IsMatchIntegrityValid(match))
                {
                    _logger.Error($"Invalid FILE in match result from server. Addon: {match.Id}");
                    return false;
                }

                if (match.File.Modules == null)
                {
                    _logger.Error($"Invalid MODULES in match result from server. Addon: {match.Id}");
                    return false;
                }

                // See if the match contains our scan result foldername
                return match.File.Modules.Exists((module) =>
                {
                    // Folder names are compared case-insensitively; a null folder name on either
                    // side throws.
                    return module.Foldername.ToLowerInvariant() == scanResult.Foldername.ToLowerInvariant();
                });
            });
        }

        /// <summary>
        /// Both File and LatestFiles must be present for a match to be used.
        /// </summary>
        private static bool IsMatchIntegrityValid(FingerprintMatch match)
        {
            if (match.File == null || match.LatestFiles == null)
            {
                return false;
            }

            return true;
        }
    }
}
