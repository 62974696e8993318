/*
 * Reports changed screenshots of a modpack to the agent notifications service. A deletion is
 * reported at once. Any other change waits until the file opens with FileShare.None, which fails
 * while another handle is open, and is dropped if that never happens.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Events.Modpacks;

namespace Dratavo.Domain.Events.Handling.Modpacks;

public class ModpackScreenshotChangedEventHandler : INotificationHandler<ModpackScreenshotChangedEvent>
{
    private const int MaxRetries = 10;
    private const int RetryDelayMs = 100;
    private readonly IAgentNotifications _agentNotifications;

    public ModpackScreenshotChangedEventHandler(IAgentNotifications agentNotifications)
    {
        _agentNotifications = agentNotifications;
    }

    public async Task Handle(ModpackScreenshotChangedEvent screenshotChangeEvent, CancellationToken cancellationToken)
    {
        // A deleted file can't be opened, so this path skips the probe.
        if (screenshotChangeEvent.Deleted)
        {
            _agentNotifications.RaiseModpackScreenshotsChanged(screenshotChangeEvent.ModpackId);
            return;
        }

        string filePath = screenshotChangeEvent.Path;

        // A file that cannot yet be opened exclusively is checked up to MaxRetries times, waiting
        // RetryDelayMs between attempts, and is skipped if it never becomes available.
        int attempt = 0;
        while (!IsImageFileComplete(filePath))
        {
            // With MaxRetries at 10, the file is checked at most ten times with nine 100 ms waits
            // between checks, about 900 ms of delay in all.
            if (++attempt >= MaxRetries)
            {
                return;
            }
            // A canceled token makes Task.Delay throw, which ends the handler without a
            // notification.
            await Task.Delay(RetryDelayMs, cancellationToken);
        }

        _agentNotifications.RaiseModpackScreenshotsChanged(screenshotChangeEvent.ModpackId);
    }

    private static bool IsImageFileComplete(string filePath)
    {
        try
        {
            using (new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
            {
                return true;
            }
        }
        catch
        {
            return false;
        }
    }
}
