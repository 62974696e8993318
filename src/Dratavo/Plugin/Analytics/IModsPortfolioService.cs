/*
 * Contract for sending one mods portfolio analytics event asynchronously.
 */
using System.Threading.Tasks;

namespace Dratavo.Plugin.Analytics
{
    public interface IModsPortfolioService
    {
        Task SendModsPortfolioEventAsync();
    }
}
