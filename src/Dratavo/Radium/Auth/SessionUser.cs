/*
 * Session record with the user's identity and two auth tokens, plus field-wise equality and a
 * shallow copy.
 */
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Auth
{
	public class SessionUser : IDesktopServiceModel
	{
		/// <summary>
		/// Null tokens are omitted from the JSON output.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ModsAuthToken { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string FuelAuthToken { get; set; }
		
		public string DisplayName { get; set; }
		public string ID { get; set; }
		public string Login { get; set; }

		public static bool AreEqual(SessionUser a, SessionUser b)
		{
			if (a == null && b == null) { return true; }
			if (a == null || b == null) { return false; }
			return (a.ModsAuthToken == b.ModsAuthToken)
				&& (a.FuelAuthToken == b.FuelAuthToken)
				&& (a.DisplayName == b.DisplayName)
				&& (a.ID == b.ID)
				&& (a.Login == b.Login);
		}

		/// <summary>
		/// MemberwiseClone copies every property, and since all of them are strings, the copy can
		/// be changed without touching the original.
		/// </summary>
		public SessionUser Clone()
		{
			return (SessionUser)this.MemberwiseClone();
		}
	}
}
