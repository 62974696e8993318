/*
 * Holds three HTTP header names as string constants, so each is spelled once.
 */
namespace Dratavo.Server.Communication
{
	public static class HttpHeaderName
	{
		public const string Referer = "Referer";
		public const string XApiKey = "x-api-key";
		public const string UserAgent = "User-Agent";
	}
}
