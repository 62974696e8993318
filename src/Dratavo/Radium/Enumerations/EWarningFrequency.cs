/*
 * Encodes warning frequency as bit flags. Startup combines WarnOnce and WarnAlways into 2 | 4 = 6,
 * and All adds WarnOnError for 7.
 */
using System;

namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	[Flags]
	public enum EWarningFrequency
	{
		None = 0,
		WarnOnError = 1,
		WarnOnce = 1 << 1,
		WarnAlways = 1 << 2,
		Startup = WarnOnce | WarnAlways,
		All = WarnOnError | WarnOnce | WarnAlways
	}

	// ==================================================
}
