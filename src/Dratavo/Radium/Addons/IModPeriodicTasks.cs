/*
 * Contract for one awaitable operation that performs periodic mod tasks.
 */
using System.Threading.Tasks;

namespace Dratavo.Radium.Addons
{
    public interface IModPeriodicTasks
    {
        Task DoPeriodicTasksAsync();
    }
}
