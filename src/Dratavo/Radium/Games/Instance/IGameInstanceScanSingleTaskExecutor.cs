/*
 * Runs an async action for a game instance id only when none is pending.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Radium.Games.Instance
{
    public interface IGameInstanceScanSingleTaskExecutor
    {
        Task ExecuteIfNoPendingAsync(Guid gameInstanceID, Func<Task> action);
    }
}
