namespace Dratavo.TechService.Discord
{
	/// <summary>
	/// Rich presence shown in the user's Discord client. Initialize must be called before any other
	/// method; ShutDown ends the connection.
	/// </summary>
	public interface IDiscordRPCService
	{
		void Initialize();

		void ClearPresence();

		void UpdatePresence(
			string details,
			string state,
			string largeImageKey,
			string largeImageText,
			string smallImageKey,
			string smallImageText,
			bool showTimestamps,
			double endTime,
			string button1Text, string button1Url,
			string button2Text, string button2Url,
			string button3Text, string button3Url);

		void ShutDown();
	}
}
