/*
 * Declares a desktop adapter that raises process change events and answers, as a boolean, whether
 * to switch to alpha.
 */
using Dratavo.Radium.Desktop.Framework;
using System;
using Dratavo.Radium.Desktop.Models.Game;

namespace Dratavo.Radium.Desktop.Adapters
{
	public interface IProcessAdapter : IDesktopAdapter
	{
        event EventHandler<ProcessChangedEventArgs> ProcessChanged;

        bool ShouldSwitchToAlpha();

	}
}
