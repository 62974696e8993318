namespace FenlaLia.Contract.Minecraft
{
	/// <summary>
	/// A stored custom skin as sent to the client; data holds the image in base 64.
	/// </summary>
	public class MinecraftCustomSkinModel
	{
		public string id { get; set; }

		public string uuid { get; set; }

		public string name { get; set; }

		public string url { get; set; }

		public long addedAt { get; set; }

		public string data { get; set; }

		public string variant { get; set; }
	}
}
