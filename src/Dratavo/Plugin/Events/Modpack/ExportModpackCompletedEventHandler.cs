using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Modpacks;

using MediatR;

using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Events.Modpack;

/// <summary>
/// Export Modpack Completed Event Handler
/// </summary>
public class ExportModpackCompletedEventHandler : INotificationHandler<ExportModpackCompletedEvent>
{
    private readonly IAgentNotifications _agentNotifications;

    /// <summary>
    /// Creates a new <see cref="ExportModpackCompletedEventHandler" />
    /// </summary>
    /// <param name="agentNotifications">Agent Notification Events to broadcast on</param>
    public ExportModpackCompletedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    /// <summary>
    /// Handles the ExportModpackCompletedEvent
    /// </summary>
    public Task Handle(ExportModpackCompletedEvent notification, CancellationToken cancellationToken)
    {
        // Success, error message and exported file path are passed as separate values; the error
        // and path are forwarded as given whether or not the export succeeded.
        _agentNotifications.RaiseExportModpackCompleted(notification.Success, notification.ErrorMessage, notification.ExportedFilePath);

        return Task.CompletedTask;
    }
}
