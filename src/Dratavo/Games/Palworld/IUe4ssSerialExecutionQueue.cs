/*
 * Contract for handing async work to a queue; callers await the returned Task.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Games.Palworld
{
    public interface IUe4ssSerialExecutionQueue
    {
        Task Enqueue(Func<Task> asyncAction);
    }
}
