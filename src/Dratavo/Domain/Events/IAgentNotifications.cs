/*
 * Declares one void method per notification kind; a few take a prebuilt event object, but most
 * take loose values whose lists match the constructor parameters of the event classes alongside
 * it. Nothing is returned, so no signature reports whether delivery happened.
 */
namespace Dratavo.Domain.Events
{
    using Dratavo.Domain.Events.Projects.Operation;
    using Dratavo.Domain.Events.Operation;
    using Dratavo.Domain.Projects;
    using Dratavo.Domain.Projects.Operation;

    /// <summary>
    /// Represents the service that provides push notifications into the event loop.
    /// </summary>
    public interface IAgentNotifications {
        void RaiseInitialized();
        void RaiseProjectOperationProgressEvent(ProjectOperationProgressEvent @event);
        void RaiseProjectOperationCompletedEvent(ProjectOperationCompletedEvent @event);
        void RaiseOperationProgressEvent(OperationProgressEvent @event);
        void RaiseProjectOperationChangedEvent(ProjectOperationChangedEvent @event);
        void RaiseProjectOperationsDeletedEvent(ProjectOperationsDeletedEvent @event);
        void RaiseInstalledProjectChanged(string id);
        /// <summary>
        /// This name has two overloads: this one takes an untyped instance, the next takes the
        /// collection id, collection type and a typed ProjectInstance.
        /// </summary>
        void RaiseProjectInstanceChanged(object instance);
        void RaiseProjectInstanceChanged(string projectCollectionId, InstanceType projectCollectionType, ProjectInstance instance);
        void RaiseProjectUninstalled(string projectCollectionId, InstanceType projectCollectionType, ProjectInstance projectInstance);
        /// <summary>
        /// The three scan methods take the same values, in the same order, as the GamesScanStarted,
        /// GamesScanProgress and GamesScanCompleted event constructors.
        /// </summary>
        void RaiseGamesScanStarted(bool isComprehensive);
        void RaiseGamesScanProgress(string currentVolumeLabel, int currentVolumeIndex, int totalVolumeCount, int progress, string rootFolder, string currentFolder);
        void RaiseGamesScanCompleted(bool isComprehensive, bool canceled);
        void RaiseModpackDetected(string modpackId);
        void RaiseModpackChanged(string modpackId);
        void RaiseModpackLaunched(string modpackId);
        void RaiseModpackInstalled(int gameId, string operationId, string modpackId, int? projectId, int? fileId, string name, string thumbnailUrl);
        /// <summary>
        /// Unlike ModpackInstallationFailedEvent's constructor, every argument here is required, so
        /// callers pass null themselves for an absent project id, reason or instance id.
        /// </summary>
        void RaiseModpackInstallationFailed(string errorMessage, int? projectId, string errorReason, string instanceId);
        /// <summary>
        /// The reason is already text here, while DeleteModpackCompletedEvent takes an
        /// OperationCompletionReason and converts it to a string itself.
        /// </summary>
        void RaiseModpackDeleted(string modpackId, int projectId, string operationId, string reason, string errorMessage);
        void RaiseModpackScreenshotsChanged(string instanceId);
        void RaiseNetworkStatusChanged(bool isInternetAvailable);
        void RaiseProcessOutputReceived(int id, string output, bool isError);
        /// <summary>
        /// terminatedByApp has no default here, though ProcessExitedEvent's constructor defaults it
        /// to false.
        /// </summary>
        void RaiseProcessExited(int id, int? exitCode, bool terminatedByApp);
        void RaiseExportModpackCompleted(bool success, string errorMessage, string exportedFilePath);
        void RaiseGamePrerequisitesInstallCompleted(int gameId);
    }
}
