using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	/// <summary>
	/// Properties use plain JsonProperty, so their C# names are the JSON keys; renaming a property
	/// changes the wire format.
	/// </summary>
	public class NewGameEventArgs : EventArgs, IDesktopAdapterModel
	{
		/// <summary>
		/// The ID of the game.
		/// </summary>
		[JsonProperty]
		public int GameID
		{
			// Int defaults to 0 when the field is absent, which cannot be told apart from a real
			// zero ID.
			get;
			set;
		}

		/// <summary>
		/// The name of the game.
		/// </summary>
		[JsonProperty]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// A boolean indicating whether or not this game supports automatching.
		/// </summary>
		[JsonProperty]
		public bool SupportsAutomatching
		{
			get;
			set;
		}

		/// <summary>
		/// If true, the game supports the overlay.
		/// </summary>
		[JsonProperty]
		public bool SupportsOverlay
		{
			get;
			set;
		}

		/// <summary>
		/// If true, automatching is enabled for the game by default.
		/// </summary>
		[JsonProperty]
		public bool DefaultEnableAutomatching
		{
			// These defaults are separate from the Supports flags, so consumers should check
			// support before honouring them.
			get;
			set;
		}

		/// <summary>
		/// If true, the overlay is enabled for the game by default.
		/// </summary>
		[JsonProperty]
		public bool DefaultEnableOverlay
		{
			get;
			set;
		}
	}
}
