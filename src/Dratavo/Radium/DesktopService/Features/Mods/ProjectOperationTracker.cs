/*
 * Turns the lifecycle of one install task into project operation events on the event bus.
 * TrackProjectInstallAsync first subscribes to the task token's PropertyChanged event and the
 * task's Completed event, then publishes an initial progress event followed by a Pending status.
 * Each token change publishes a progress event, and the first change also publishes InProgress. On
 * completion both handlers are detached, the completion reason is mapped to a final status, and a
 * status event, a reset progress event and a completion event are published in that order. An int
 * flag shared by both handlers stops InProgress from being published more than once, and also once
 * completion has run.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Radium.InstallManagement;


namespace Dratavo.Radium.DesktopService.Features.Mods
{
    public class ProjectOperationTracker : IProjectOperationTracker
    {
        private readonly IEventBusService _eventBusService;

        public ProjectOperationTracker(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService;
        }

        public async Task TrackProjectInstallAsync(ProjectOperationContext operationContext, IInstallTask task,
            bool update = false)
        {
            // The flag means 0 = InProgress not yet claimed, 1 = claimed by the first property
            // change, 2 = task completed. Both lambdas capture it, so they share the same value.
            var inProgressEventPublished = 0;
            // This async lambda is async void. The event source does not await it, so overlapping
            // changes can publish at the same time, and their exceptions do not reach
            // TrackProjectInstallAsync.
            var propertyChangedHandler = new System.ComponentModel.PropertyChangedEventHandler(async (sender, e) =>
            {
                // Only the first call swaps 0 to 1 and gets true. Later calls, and any call after
                // completion has stored 2, get false.
                var publishInProgress = Interlocked.CompareExchange(ref inProgressEventPublished, 1, 0) == 0;
                // sender is cast to InstallToken, because this handler is attached only to
                // task.Token.
                await NotifyTaskProgress(operationContext, (InstallToken)sender, update);

                // Example: the first change claims the flag, but completion runs while its
                // progress event is being published. The flag then reads 2, so InProgress is
                // skipped.
                if (publishInProgress && Volatile.Read(ref inProgressEventPublished) != 2)
                {
                    // The flag is set before the await so that later changes that arrive while the
                    // publish is still pending do not publish InProgress again, and completion sets
                    // it to 2 so that InProgress is not published after Completed.
                    await _eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(
                        operationContext.OperationId,
                        operationContext.GameId, 
                        operationContext.ProjectId,
                        operationContext.FileId,
                        operationContext.Name,
                        ProjectOperationStatus.InProgress,
                        operationContext.AuthorName,
                        operationContext.ThumbnailUrl,
                        instanceId: null,
                        projectType: operationContext.ProjectType,
                        operationType: operationContext.OperationType),
                        operationContext.ProjectCollection?.Id));
                }
            });

            task.Token.PropertyChanged += propertyChangedHandler;

            // The variable is declared null first so the lambda can refer to itself and
            // unsubscribe on its first run, which means it handles completion only once.
            InstallTaskCompletedEventHandler completedHandler = null;
            completedHandler = async (args) =>
            {
                task.Completed -= completedHandler;
                // The flag is set to 2 before the final events are published, so a property change
                // that is still in flight skips InProgress.
                Interlocked.Exchange(ref inProgressEventPublished, 2);

                var token = task.Token;
                // The progress handler is detached before the final events, so later token changes
                // no longer publish progress for this operation.
                if (token != null)
                    token.PropertyChanged -= propertyChangedHandler;

                await NotifyTaskComplete(operationContext, task, args, update);
            };

            task.Completed += completedHandler;

            // Subscriptions are made before the first progress and Pending events are sent, so a
            // change or completion raised in the meantime is not lost. This also means InProgress
            // or Completed can be published before Pending.
            await NotifyTaskProgress(operationContext, task.Token, update);
            // instanceId is null here because the instance id is only known from the completion
            // result, which the final status event carries.
            await _eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(
                operationContext.OperationId,
                operationContext.GameId, 
                operationContext.ProjectId,
                operationContext.FileId,
                operationContext.Name, 
                ProjectOperationStatus.Pending, 
                operationContext.AuthorName,
                operationContext.ThumbnailUrl, 
                instanceId: null,
                projectType: operationContext.ProjectType,
                operationType: operationContext.OperationType),
                operationContext.ProjectCollection?.Id));
        }

        /// <summary>
        /// This copies the token's short status, status message, progress and byte counts into a
        /// single progress event. It is used once at the start and again on every token change.
        /// </summary>
        private async Task NotifyTaskProgress(ProjectOperationContext operationContext, InstallToken taskToken, bool update)
        {
            await _eventBusService.Publish(new ProjectOperationProgressEvent(
                operationContext, 
                status: taskToken.ShortStatusMessage, 
                message: taskToken.StatusMessage, 
                progress: taskToken.Progress,
                downloadedBytes: taskToken.DownloadedBytes,
                totalBytes: taskToken.TotalBytes));
        }

        private async Task NotifyTaskComplete(ProjectOperationContext operationContext, IInstallTask task,
            InstallTaskCompletedEventArgs args, bool update)
        {
            // Failed is the default, so a reason not handled by the switch, such as Unknown,
            // publishes Failed with a null title.
            var status = ProjectOperationStatus.Failed;
            string statusMessageTitle = null;
            var error = false;
            switch (args.Reason)
            {
                case OperationCompletionReason.Successful:
                    statusMessageTitle = "Complete";
                    status = ProjectOperationStatus.Completed;
                    break;
                case OperationCompletionReason.Error:
                    error = true;
                    statusMessageTitle = "Error";
                    status = ProjectOperationStatus.Failed;
                    break;
                case OperationCompletionReason.Cancelled:
                    error = true;
                    statusMessageTitle = "Canceled";
                    status = ProjectOperationStatus.Cancelled;
                    break;
            }

            
            string instanceId = null;
            // An instance id is reported only when the task result is an IModInstance. Otherwise
            // the final status event carries null.
            if(args.Result is IModInstance dataString)
            {
                instanceId = dataString.InstanceID.ToString();
            }
            await _eventBusService.Publish(new ProjectOperationChangedEvent(new ProjectOperationItem(
                operationContext.OperationId,
                operationContext.GameId, 
                operationContext.ProjectId,
                operationContext.FileId,
                operationContext.Name, 
                status,
                operationContext.AuthorName,
                operationContext.ThumbnailUrl, 
                instanceId,
                projectType: operationContext.ProjectType,
                operationType: operationContext.OperationType),
                operationContext.ProjectCollection?.Id));

            // This resets progress and byte counts to 0 and uses the title as both status and
            // message. It passes canceled as true for errors as well as cancellations, together
            // with the token's error text and error reason string.
            await _eventBusService.Publish(new ProjectOperationProgressEvent(
                operationContext, 
                statusMessageTitle, 
                statusMessageTitle, 
                progress: 0, 
                task.Token?.ErrorText, 
                task.Token?.ErrorReason?.ToString(),
                canceled: error, 
                downloadedBytes: 0, 
                totalBytes: 0));

            // This is published last, after the status and progress events. Its error fields are
            // null when the task has no token.
            await _eventBusService.Publish(new ProjectOperationCompletedEvent(operationContext, args.Reason, task.Token?.ErrorReason, task.Token?.ErrorText));
        }
    }
}
