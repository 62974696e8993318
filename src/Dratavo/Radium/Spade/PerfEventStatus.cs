/*
 * Outcomes of a perf event, each tied to a lowercase string through StringValue.
 */
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Spade
{
	public enum PerfEventStatus
	{
		[StringValue("success")]
		Success = 1,

		[StringValue("error")]
		Error = 2,
	}
}
