/*
 * Declares a desktop adapter contract whose only job is to report application errors to
 * subscribers through one event.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Help;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IHelpAdapter : IDesktopAdapter
	{
		event EventHandler<NotifyAppErrorEventArgs> NotifyAppError;
	}
}
