/*
 * Saves a project operation and then relays the event to the agent notifications service. An item
 * with a positive ProjectId is rebuilt with details from the project repository before saving; any
 * other item is saved as received. A null item ends the handler with nothing saved or raised.
 */
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Projects.Operation;
using MediatR;

namespace Dratavo.Domain.Events.Handling.Projects.Operation;

public class ProjectOperationChangedEventHandler : INotificationHandler<ProjectOperationChangedEvent>
{
    private readonly IProjectOperationService _projectOperationService;
    private readonly IProjectRepository _projectRepository;
    private readonly IAgentNotifications _agentNotifications;

    public ProjectOperationChangedEventHandler(IProjectOperationService projectOperationService, IProjectRepository projectRepository, IAgentNotifications agentNotifications)
    {
        _projectOperationService = projectOperationService;
        _projectRepository = projectRepository;
        _agentNotifications = agentNotifications;
    }

    public async Task Handle(ProjectOperationChangedEvent notification, CancellationToken cancellationToken)
    {
        var item = notification.Item;
        if (item == null)
        {
            return;
        }

        if (item.ProjectId > 0)
        {
            //since it already has values, we need to update them on save.

            var project = await _projectRepository.GetProjectByIdAsync(item.ProjectId, fetchFromService: true, forceUpdate: false);
            // fileName below comes only from this cached lookup, so it is null whenever the lookup
            // returns null.
            var addonFile = _projectRepository.GetAddonFileById(item.ProjectId, item.FileId, searchInCache: true);

            var defaultAttachment = project?.DefaultAttachment;
            var thumbnailUrl = item.ThumbnailUrl;
            // The thumbnail is taken from the default attachment's ThumbnailUrl first, then its
            // Url, then the item's own. For example, an empty ThumbnailUrl with Url "a.png" gives
            // "a.png", and a null project keeps the item's value.
            if (!string.IsNullOrEmpty(defaultAttachment?.ThumbnailUrl))
            {
                thumbnailUrl = defaultAttachment.ThumbnailUrl;
            }
            else if(!string.IsNullOrEmpty(defaultAttachment?.Url))
            {
                thumbnailUrl = defaultAttachment.Url;
            }
            // Title and author fall back to the item's values when the project or its value is
            // null. Apart from thumbnail and file name, the remaining fields are copied straight
            // from the item.
            await _projectOperationService.SaveOperationAsync(new ProjectOperationItem(
                operationId: item.OperationId,
                gameId: item.GameId,
                projectId: item.ProjectId,
                fileId: item.FileId,
                title: project?.Name ?? item.Title,
                status: item.Status,
                author: project?.PrimaryAuthorName ?? item.Author,
                thumbnailUrl: thumbnailUrl,
                instanceId: item.InstanceId,
                projectType: item.ProjectType,
                fileName: addonFile?.FileName,
                canRetry: item.CanRetry,
                operationType: item.OperationType)
            );
        }
        else
        {
            //this notification already has the values to save.
            await _projectOperationService.SaveOperationAsync(item);
        }
        
        // Listeners get the notification as received, not the enriched item that was saved.
        _agentNotifications.RaiseProjectOperationChangedEvent(notification);
    }
}
