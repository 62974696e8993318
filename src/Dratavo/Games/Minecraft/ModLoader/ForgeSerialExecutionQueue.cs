/*
 * Plain TaskQueue under the IForgeSerialExecutionQueue interface; it only passes the logger to its
 * base.
 */
using Dratavo.Logging;
using Dratavo.Common.Threading;

namespace Dratavo.Games.Minecraft.ModLoader
{
	internal class ForgeSerialExecutionQueue : TaskQueue, IForgeSerialExecutionQueue
	{
		public ForgeSerialExecutionQueue(ILogger logger) : base(logger)
		{
		}
	}
}
