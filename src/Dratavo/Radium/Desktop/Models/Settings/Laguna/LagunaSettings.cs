using Dratavo.Radium.Desktop.Framework;
using Newtonsoft.Json;
using System;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	/// <summary>
	/// Laguna settings
	/// </summary>
	public class LagunaSettings : IDesktopAdapterModel
	{
		/// <summary>
		/// User settings
		/// </summary>
		[JsonProperty( "settings" )]
		public Settings Settings
		{
			get;
			set;
		}

		/// <summary>
		/// Last Window Bounds encoded in Json
		/// </summary>
		[JsonProperty( "windowBounds" )]
		public WindowBounds WindowBounds
		{
			get;
			set;
		}

		/// <summary>
		/// Session information saved in the config
		/// </summary>
		[JsonProperty( "session" )]
		public LagunaSession Session
		{
			get;
			set;
		}

		[JsonProperty( "locale" )]
		public string Locale
		{
			get;
			set;
		}

		/// <summary>
		/// Key keeps its capitalised spelling unlike the other camelCase keys; changing it would
		/// drop the saved selection.
		/// </summary>
		[JsonProperty( "SelectedGameInstanceID" )]
		public string SelectedGameInstanceID
		{
			get;
			set;
		}
		/// <summary>
		/// Not marked for JSON, so it is computed on read; null, blank or unparseable IDs all yield
		/// null rather than throwing.
		/// </summary>
		public Guid? SelectedGameInstanceGuid
		{
			get
			{
                // TryParse leaves this as Guid.Empty on failure, but that value is never returned.
                Guid returnVal;
				return string.IsNullOrWhiteSpace( SelectedGameInstanceID ) || !Guid.TryParse( SelectedGameInstanceID, out returnVal ) ? (Guid?)null : returnVal;
			}
		}
	}
}
