/*
 * Encodes compatibility areas as bit flags 1, 2, 4, 8 and 16. All ORs the five together and equals
 * 31, while None is 0.
 */
using System;

namespace Dratavo.Radium.Enumerations
{
	// ==================================================

	[Flags]
	public enum ECompatibilityLevel
	{
		None = 0,
		Connection = 1,
		FileSystem = 1 << 1,
		Performance = 1 << 2,
		Crash = 1 << 3,
		Overlay = 1 << 4,
		All = Connection | FileSystem | Performance | Crash | Overlay
	}

	// ==================================================
}
