/*
 * Contract that runs a supplied async delegate through the queue. The cancellation token is
 * optional and defaults to none.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.ModLoader
{
    public interface IForgeSerialExecutionQueue
    {
        Task RunAsync(Func<Task> task, CancellationToken cancellationToken = default(CancellationToken));
    }
}
