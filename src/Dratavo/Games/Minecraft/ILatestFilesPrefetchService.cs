/*
 * Defines the contract for running the latest-files prefetch as one awaitable pass.
 */
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft
{
    public interface ILatestFilesPrefetchService
    {
        Task RunAsync();
    }
}
