/*
 * Ranks bug priority from Critical at 1 to Low at 4, each member carrying a one-letter Description
 * attribute. The value 0 matches no member.
 */
using System.ComponentModel;

namespace Dratavo.Radium.Enumerations
{
	// ==================================================
	
	public enum EBugPriority
	{
		[Description("c")]Critical = 1,
		[Description("h")]High,
		[Description("m")]Medium,
		[Description("l")]Low
	}

	// ==================================================
}
