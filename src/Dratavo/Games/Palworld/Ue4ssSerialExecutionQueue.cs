/*
 * Concrete queue type that inherits SerialQueue, which supplies the Enqueue the interface
 * requires.
 */
using Dratavo.Common.Threading;

namespace Dratavo.Games.Palworld
{
    internal class Ue4ssSerialExecutionQueue : SerialQueue, IUe4ssSerialExecutionQueue
    {
    }
}
