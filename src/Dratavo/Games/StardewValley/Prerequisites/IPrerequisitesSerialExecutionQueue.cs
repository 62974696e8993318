/*
 * Lets callers submit asynchronous prerequisite work and await the task that Enqueue returns.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Games.StardewValley.Prerequisites
{
    internal interface IPrerequisitesSerialExecutionQueue
    {
        Task Enqueue(Func<Task> asyncAction);
    }
}
