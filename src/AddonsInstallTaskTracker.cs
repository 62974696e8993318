/*
 * Reports the progress and outcome of one addon install task. The event bus gets a progress event
 * for each token property change and one final event at completion, and the delegate gets a
 * summary. InstallAddonTask subscribes to the task's token and Completed event, then publishes the
 * current state at once. The completion handler detaches both listeners before reporting, so
 * nothing more is published for that task.
 */
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Projects.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Radium;
using Dratavo.Radium.DesktopService.Features.Mods.Contracts;
using Dratavo.Radium.InstallManagement;
using System;
using System.ComponentModel;

public class AddonsInstallTaskTracker : IAddonsInstallTaskTracker
{
    /// <summary>
    /// May be null: NotifyTaskComplete calls it with a null-conditional, so without a delegate only
    /// the bus events are sent.
    /// </summary>
    private Dratavo.Radium.DesktopService.Features.Mods.IAddonsInstallTaskTrackerDelegate _delegate;

    private readonly IEventBusService _eventBusService;

    public AddonsInstallTaskTracker(Dratavo.Radium.DesktopService.Features.Mods.IAddonsInstallTaskTrackerDelegate delegate_, IEventBusService eventBusService)
    {
        _delegate = delegate_;
        _eventBusService = eventBusService;
    }

    public void InstallAddonTask(ProjectOperationContext operationContext, IInstallTask task, bool update = false)
    {
        // Both handlers are declared null before they are assigned so each lambda can refer to
        // itself or the other when it unsubscribes.
        PropertyChangedEventHandler propertyChangedHandler = null;
        InstallTaskCompletedEventHandler completedHandler = null;

        propertyChangedHandler = (sender, e) =>
        {
            this.NotifyTaskProgress(operationContext, (InstallToken)sender, update);
        };
        task.Token.PropertyChanged += propertyChangedHandler;

        completedHandler = (args) =>
        {
            // Detaching itself first means the completion report runs at most once per
            // subscription, even if Completed is raised again.
            task.Completed -= completedHandler;
            var token = task.Token;
            // The token's last property change comes before completion, so the progress listener
            // is removed only now; a null token just skips removal.
            if (token != null)
            {
                token.PropertyChanged -= propertyChangedHandler; // last event updates the token, so post notify we remove this listener
            }
            this.NotifyTaskComplete(operationContext, task, args, update);
        };
        task.Completed += completedHandler;

        // Published after subscribing so listeners see the starting status and progress even if
        // the token never changes.
        this.NotifyTaskProgress(operationContext, task.Token, update);
    }

    private void NotifyTaskProgress(ProjectOperationContext operationContext, InstallToken taskToken, bool update)
    {
        _eventBusService.Publish(new ProjectOperationProgressEvent
        (
            operationContext: operationContext,
            status: taskToken.ShortStatusMessage,
            message: taskToken.StatusMessage,
            progress: taskToken.Progress
        ));
    }

    private void NotifyTaskComplete(ProjectOperationContext operationContext, IInstallTask task, InstallTaskCompletedEventArgs args, bool update)
    {
        bool isError = false;
        string switchText = null;
        // Successful gives "Complete"; Error and Cancelled set isError, which is sent as canceled.
        // Any other reason leaves the text null and isError false.
        switch (args.Reason)
        {
            case OperationCompletionReason.Successful:
                switchText = "Complete";
                break;

            case OperationCompletionReason.Error:
                isError = true;
                switchText = "Error";
                break;

            case OperationCompletionReason.Cancelled:
                isError = true;
                switchText = "Canceled";
                break;
        }

        _eventBusService.Publish(new ProjectOperationProgressEvent
        (
            operationContext: operationContext,
            status: switchText,
            message: switchText,
            progress: 0,
            error: task.Token?.ErrorText,
            errorReason: task.Token?.ErrorReason?.ToString(),
            canceled: isError
        ));

        var completionEvent = new AddonTaskCompletionEventArgs
        {
            projectCollectionId = operationContext.ProjectCollection.Id,
            projectCollectionType = (int)operationContext.ProjectCollection.Type,
            addonId = operationContext.ProjectId,
            fileId = operationContext.FileId,
            status = (InstallTaskCompletionReason)args.Reason,
            error = (InstallTaskErrorReason?)task.Token?.ErrorReason,
            errorReason = task.Token?.ErrorText,
        };

        // Successful sets success; Error and Cancelled both set canceled to true; any other reason
        // leaves success false and canceled null.
        switch (args.Reason)
        {
            case OperationCompletionReason.Successful:
                completionEvent.success = true;
                break;
            case OperationCompletionReason.Error:
                completionEvent.canceled = true;
                break;
            case OperationCompletionReason.Cancelled:
                completionEvent.canceled = true;
                break;
        }

        _delegate?.OnAddonTaskFinished(completionEvent); ;
    }
}
