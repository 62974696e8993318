namespace FenlaLia.Contract.Minecraft
{
	/// <summary>
	/// A saved Minecraft server as the client sends and receives it; categories travel as a list
	/// of names.
	/// </summary>
	public class MinecraftServerModel : BaseServiceRequest<MinecraftServerModel>
	{
		public string id { get; set; }

		public string name { get; set; }

		public string address { get; set; }

		public int? modpackProjectId { get; set; }

		public int? modpackFileId { get; set; }

		public string thumbnailUrl { get; set; }

		public bool owned { get; set; }

		public string[] categories { get; set; }
	}
}
