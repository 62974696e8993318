using System;
using Dratavo.Common.Threading;

namespace Dratavo.Radium.Games.Instance
{
    /// <summary>
    /// Hands out one serial queue per game instance, so work on the same instance runs in order.
    /// </summary>
    public interface IGameInstanceExecutionQueueRepository
    {
        ISerialQueue GetOrCreate(Guid id);
        /// <summary>
        /// Same lookup keyed by the string form of the instance ID.
        /// </summary>
        ISerialQueue GetOrCreate(string id);
    }
}
