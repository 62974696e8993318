/*
 * Declares the agent's notification surface in two styles. Callers invoke Raise methods with typed
 * arguments for initialization, project instance changes, game scans, modpacks, export results,
 * network status and game prerequisites. Subscribers attach to events that each carry a single
 * object payload for addon tasks, game instance scans, sync activity, Minecraft instances and
 * launcher installs. The interface does not fix the payload types or the order in which
 * notifications arrive.
 */
using System;
using FenlaLia.Contract.Games.Scan;
using FenlaLia.Contract.Modpacks;
using FenlaLia.Contract.Project;

namespace FenlaLia.Contract.Agent
{
    public interface IAgentNotifications
    {
        void RaiseInitialized();
        /// <summary>
        /// Every event here is typed Action&lt;object&gt;, so a subscriber must know the concrete
        /// payload type to cast to; the interface does not state it.
        /// </summary>
        event Action<object> onInstallAddonTaskProgress;
        event Action<object> onUpdateAddonTaskProgress;
        event Action<object> onAddonTaskCompletion;
        event Action<object> onGameInstanceAddonDetected;
        event Action<object> onGameInstanceAddonUninstalled;
        event Action<object> onAddonInstanceChanged;

        void RaiseProjectInstanceChanged(string containerInstanceId, ProjectInstanceModel instance);
        void RaiseProjectInstanceUninstalled(ProjectInstanceUninstalledClientEvent @event);

        event Action<object> onAnalyzingGameInstance;
        event Action<object> onGameInstanceDetected;
        event Action<object> onGameInstanceChanged;
        event Action<object> onGameInstanceScanStarted;
        event Action<object> onGameInstanceScanCompleted;
        
        void RaiseGamesScanStarted(bool isComprehensive);
        void RaiseGamesScanProgress(GamesScanProgressChangedClientEvent @event);
        /// <summary>
        /// Scan completion reports cancellation through its own flag rather than through a separate
        /// event.
        /// </summary>
        void RaiseGamesScanCompleted(bool isComprehensive, bool canceled);

        void RaiseModpackDetected(Guid modpackId);
        void RaiseModpackDeleted(Guid modpackId);
        void RaiseExportModpackCompleted(bool success, string errorMessage, string exportedFilePath);
        
        event Action<object> onSyncManagerIsBusyChanged;
        void RaiseNetworkStatusChanged(bool isInternetAvailable);
        
        event Action<object> onMinecraftInstanceChanged;
        event Action<object> onMinecraftInstanceTaskProgressChanged;
        event Action<object> onMinecraftInstanceTaskCompleted;
        event Action<object> onMinecraftLauncherInstallCompleted;
        event Action<object> onMinecraftLauncherInstallProgress;

        void RaiseGamePrerequisitesInstallCompleted(int gameId);
    }
}
