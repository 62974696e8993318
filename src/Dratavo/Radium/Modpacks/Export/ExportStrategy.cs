/*
 * Routes modpack export work to a per-game implementation. The constructor indexes the injected
 * IConcreteExportStrategy instances by their GameId. Each IExportStrategy method then looks up the
 * caller's game and forwards the remaining arguments unchanged. The GameId is dropped on
 * forwarding because each concrete strategy already belongs to exactly one game.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Radium.InstallManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Radium.Modpacks.Export
{
    /// <summary>
    /// Game-keyed facade: callers pass the GameId on every call instead of resolving a concrete
    /// strategy themselves.
    /// </summary>
    public interface IExportStrategy
    {
        string[] GetExcludedFiles(GameId gameId, string instanceId);
        Task<ManifestBuildResult> BuildManifestAsync(GameId gameId, string instanceId, ExportModpackSelectionItem selectionRoot, string tempDir, string profileName, string packageVersion, string imagePath, int? recommendedRam = null);
        List<ExportModpackSelectionItem> SelectOverrideTargets(GameId gameId, string instanceId, ExportModpackSelectionItem selectionRoot, bool excludeJarsFromOverrides = false);
        Task TrackTaskProgressAsync(GameId gameId, string instanceId, IInstallTask task);
    }

    /// <summary>
    /// Sends each call to the concrete strategy registered for the game. An unknown game gets empty
    /// results and no-ops; BuildManifestAsync completes with a default result.
    /// </summary>
    public class ExportStrategy : IExportStrategy
    {
        /// <summary>
        /// Keyed by each strategy's own GameId property, so at most one strategy can serve a given
        /// game.
        /// </summary>
        private readonly Dictionary<GameId, IConcreteExportStrategy> _strategies;

        public ExportStrategy(IEnumerable<IConcreteExportStrategy> strategies)
        {
            // ToDictionary throws ArgumentException if two registered strategies report the same
            // GameId, so construction fails rather than silently picking one.
            _strategies = strategies?.ToDictionary(s => s.GameId);
        }

        public string[] GetExcludedFiles(GameId gameId, string instanceId)
        {
            // Unknown games get a shared empty array rather than null, so callers can enumerate
            // the result without a null check.
            if (!_strategies.TryGetValue(gameId, out var impl))
            {
                return Array.Empty<string>();
            }
            return impl.GetExcludedFiles(instanceId);
        }

        /// <summary>
        /// The default of the ManifestBuildResult class is null, so for an unknown game the
        /// returned task completes with a null result.
        /// </summary>
        public Task<ManifestBuildResult> BuildManifestAsync(GameId gameId, string instanceId, ExportModpackSelectionItem selectionRoot, string tempDir, string profileName, string packageVersion, string imagePath, int? recommendedRam = null)
        {
            if (!_strategies.TryGetValue(gameId, out var impl))
            {
                // Returns a completed Task with a default result for an unknown game.
                return Task.FromResult(default(ManifestBuildResult));
            }

            // The returned task comes straight from the concrete strategy; no await or wrapping
            // happens here.
            return impl.BuildManifestAsync(instanceId, selectionRoot, tempDir, profileName, packageVersion, imagePath, recommendedRam);
        }

        public List<ExportModpackSelectionItem> SelectOverrideTargets(GameId gameId, string instanceId, ExportModpackSelectionItem selectionRoot, bool excludeJarsFromOverrides = false)
        {
            if (!_strategies.TryGetValue(gameId, out var impl))
            {
                // A fresh list is built per call, so a caller that adds to it cannot affect later
                // results.
                return new List<ExportModpackSelectionItem>();
            }

            return impl.SelectOverrideTargets(instanceId, selectionRoot, excludeJarsFromOverrides);
        }

        /// <summary>
        /// For an unknown game the method returns before any await, so the task is already complete
        /// when handed back.
        /// </summary>
        public async Task TrackTaskProgressAsync(GameId gameId, string instanceId, IInstallTask task)
        {
            if (!_strategies.TryGetValue(gameId, out var impl))
            {
                return;
            }

            await impl.TrackTaskProgressAsync(instanceId, task);
        }
    }
}
