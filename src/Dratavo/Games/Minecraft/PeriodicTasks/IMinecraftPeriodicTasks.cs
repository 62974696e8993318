/*
 * Contract with one async method that runs the periodic work in a single call.
 */
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.PeriodicTasks
{
    public interface IMinecraftPeriodicTasks
    {
        Task DoPeriodicTasksAsync();
    }
}
