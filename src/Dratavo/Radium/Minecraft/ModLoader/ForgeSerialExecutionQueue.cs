/*
 * Adds nothing to SerialQueue; it lets one serial queue be resolved as a distinct type through
 * IForgeSerialExecutionQueue.
 */
using Dratavo.Common.Threading;


namespace Dratavo.Radium.Minecraft.ModLoader
{
    internal class ForgeSerialExecutionQueue : SerialQueue, IForgeSerialExecutionQueue
    {
        #region Constructors

        public ForgeSerialExecutionQueue() : base()
        {
        }

      #endregion
   }
}
