/*
 * Callbacks a game instance store raises as instances are analyzed, detected, scanned and changed,
 * and as their addons are detected or uninstalled.
 */
using Dratavo.Domain.Games.Instance;
using Dratavo.Radium.Addons;
using Dratavo.Radium.DesktopService.Features.Mods.Events;

namespace Dratavo.Radium.Games
{
    public interface IGameInstanceDatabaseDelegate
    {
        void OnAnalyzingGameInstance(IGameInstance gameInstance);
        void OnGameInstanceDetected(IGameInstance gameInstance);
        void OnGameInstanceScanStarted(IGameInstance gameInstance);
        /// <summary>
        /// The caller chooses through showNotification whether this completion should also notify
        /// the user.
        /// </summary>
        void OnGameInstanceScanComplete(IGameInstance gameInstance, GameInstanceScanStatus scanStatus, bool showNotification);
        void OnGameInstanceAddonDetected(AddonInstance addon);
        void OnGameInstanceAddonUninstalled(AddonInstance addon);
        /// <summary>
        /// One call can report several reasons at once, with free-form detail strings passed
        /// alongside.
        /// </summary>
        void OnGameInstanceChanged(IGameInstance gameInstance, GameInstancesChangedReason[] reasons, string[] details);
    }
}
