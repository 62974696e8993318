/*
 * The concrete queue behind IUE4SSSerialExecutionQueue, with all behaviour inherited from
 * SerialQueue.
 */
using Dratavo.Common.Threading;

namespace Dratavo.Games.Core;

internal class UE4SSSerialExecutionQueue : SerialQueue, IUE4SSSerialExecutionQueue
{
    public UE4SSSerialExecutionQueue()
    {
    }
}
