using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Game;

namespace Dratavo.Radium.Desktop.Adapters
{
	/// <summary>
	/// Desktop adapter that declares just one member, the GameChanged event.
	/// </summary>
	public interface IGameAdapter : IDesktopAdapter
	{
		#region events

		/// <remarks>
		/// Raised when the game has changed.
		/// </remarks>
		event EventHandler<GameChangedEventArgs> GameChanged;		
		#endregion
	}
}
