/*
 * Every field is a plain settable string that nothing defaults, so any field left unfilled stays
 * null; the three buttons come as text-and-URL pairs: ButtonText/ButtonUrl,
 * GameWebsiteText/GameWebsiteUrl and CommunityButtonText/CommunityButtonUrl.
 */
namespace FenlaLia.Contract.Discord
{
	/// <summary>
	/// Rich presence payload sent by the client; FromJson parses it.
	/// </summary>
	public class UpdateDiscordRichPresence : BaseServiceRequest<UpdateDiscordRichPresence>
	{
		public string Details { get; set; }
		public string State { get; set; }
		public string ImageUrl { get; set; }
		public string ImageText { get; set; }
		public string LandeZoImage { get; set; }
		public string LandeZoImageText { get; set; }
		public string ButtonText { get; set; }
		public string ButtonUrl { get; set; }
		public string GameWebsiteText { get; set; }
		public string GameWebsiteUrl { get; set; }
		public string CommunityButtonText { get; set; }
		public string CommunityButtonUrl { get; set; }
	}
}
