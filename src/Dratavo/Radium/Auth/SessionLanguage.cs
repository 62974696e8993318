/*
 * Desktop-service model pairing a locale with a language code, with a null-aware equality check.
 */
using Dratavo.Radium.DesktopService.Framework;
using Newtonsoft.Json;

namespace Dratavo.Radium.Auth
{
	public class SessionLanguage : IDesktopServiceModel
	{
		public string Locale { get; set; }
		public string LanguageCode { get; set; }

		/// <summary>
		/// Two nulls are equal and one null is unequal; otherwise both strings must match exactly.
		/// </summary>
		public static bool AreEqual(SessionLanguage a, SessionLanguage b)
		{
			if (a == null && b == null) { return true; }
			if (a == null || b == null) { return false; }
			return (a.Locale == b.Locale) && (a.LanguageCode == b.LanguageCode);
		}
	}
}
