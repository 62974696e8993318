/*
 * One asynchronous operation that takes a Minecraft game instance and returns only task
 * completion.
 */
using System.Threading.Tasks;

namespace Dratavo.Radium.Minecraft
{
    public interface IFakeLuxorProjectDownloadService
    {
        Task FakeDownloadForgeLuxorProject(MinecraftGameInstance instance);
    }
}
