/*
 * Declares an asynchronous work queue that the UE4SS services submit work to.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Games.Core;

internal interface IUE4SSSerialExecutionQueue
{
    Task Enqueue(Func<Task> asyncAction);
}
