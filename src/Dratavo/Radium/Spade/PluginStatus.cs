/*
 * Bit flags for plugin state; members combine, and None means no bits set.
 */
using Dratavo.Common.Extensions;
using System;

namespace Dratavo.Radium.Spade
{
	[Flags]
	public enum PluginStatus
	{
		None = 0x0,
		Unknown = 0x1,
		AddonsEnabled = 0x2,
		MinecraftEnabled = 0x4
	}
}
