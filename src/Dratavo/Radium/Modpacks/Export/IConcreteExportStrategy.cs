/*
 * Per-game export contract. ExportStrategy stores each implementation by its GameId and calls
 * these methods with the game argument already removed.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Radium.InstallManagement;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Radium.Modpacks.Export
{
    public interface IConcreteExportStrategy
    {
        /// <summary>
        /// Used as the dictionary key by ExportStrategy; registering two implementations with the
        /// same value makes its constructor throw.
        /// </summary>
        GameId GameId { get; }
        string[] GetExcludedFiles(string instanceId);
        Task<ManifestBuildResult> BuildManifestAsync(string instanceId, ExportModpackSelectionItem selectionRoot, string tempDir, string profileName, string packageVersion, string imagePath, int? recommendedRam = null);
        List<ExportModpackSelectionItem> SelectOverrideTargets(string instanceId, ExportModpackSelectionItem selectionRoot, bool excludeJarsFromOverrides = false);
        Task TrackTaskProgressAsync(string instanceId, IInstallTask task);
    }
}
