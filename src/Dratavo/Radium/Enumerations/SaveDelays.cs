/*
 * Gives save intervals as negative values with a readable Description attribute each. Never is 0.
 * For every other member, the value's magnitude matches the minutes in its description; for
 * example, FifteenMinutes is -15.
 */
using System.ComponentModel;

namespace Dratavo.Radium.Enumerations
{
	// ==================================================
	
	public enum SaveDelays
	{
		[Description("Never")]Never,
		[Description("Every 5 minutes")]FiveMinutes = -5,
		[Description("Every 15 minutes")]FifteenMinutes = -15,
		[Description("Every 30 minutes")]ThirtyMinutes = -30,
		[Description("Every hour")]Hour = -60
	}

	// ==================================================
}
