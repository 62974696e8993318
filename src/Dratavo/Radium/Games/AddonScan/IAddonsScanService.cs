/*
 * Takes cached scan results keyed by string and a fingerprint match result, and returns as a list
 * the scans the match left unmatched.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dratavo.Radium.Addons.PackageFormats;
using Dratavo.Domain.Projects.Files.Fingerprint;

namespace Dratavo.Radium.Games.AddonScan
{
    public interface IAddonsScanService
    {
        List<ScanResult> GetUnmatchedScans(ConcurrentDictionary<string, ScanResult> cachedScanResults, FingerprintMatchResult result);
    }
}
