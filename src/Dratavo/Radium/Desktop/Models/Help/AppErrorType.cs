/*
 * Names the kinds of application error, numbered from zero, so CompatabilityMode is the default of
 * an unassigned value.
 */
using System;

namespace Dratavo.Radium.Desktop.Models.Help
{
	public enum AppErrorType
	{
		CompatabilityMode,
		ElevationFailed,
		OverlayHookFailed,
		OutdatedVideoDriver,
		SslFailure,
		Exception
	}
}
