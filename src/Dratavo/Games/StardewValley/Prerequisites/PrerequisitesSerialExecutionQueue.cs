/*
 * Gets its Enqueue implementation entirely from SerialQueue and exposes it through the
 * prerequisites queue interface.
 */
using Dratavo.Common.Threading;

namespace Dratavo.Games.StardewValley.Prerequisites
{
    internal class PrerequisitesSerialExecutionQueue : SerialQueue, IPrerequisitesSerialExecutionQueue
    {
    }
}
