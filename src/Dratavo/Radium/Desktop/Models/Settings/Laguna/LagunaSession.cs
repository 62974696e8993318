using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	/// <summary>
	/// Information about the current session (eg. Username)
	/// </summary>
	public class LagunaSession
	{
		/// <summary>
		/// The username of the user logged in
		/// </summary>
		[JsonProperty( "username" )]
		public string Username
		{
			// Null when no session was saved or the JSON omits the key.
			get;
			set;
		}
	}
}
