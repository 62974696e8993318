using Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common;
using Newtonsoft.Json;

namespace Dratavo.Radium.Modpacks.Models
{
	/// <summary>
	/// Request body for creating a modpack; the JSON names below are the wire contract with the UI,
	/// so renaming a property must keep its JsonProperty name.
	/// </summary>
	public class CreateModpackRequestModel : BaseServiceRequest<CreateModpackRequestModel>
	{
		/// <summary>
		/// Name of modpack being created
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// Name of original author of modpack
		/// </summary>
		[JsonProperty("author")]
		public string Author { get; set; }

		/// <summary>
		/// Game version to use for this modpack
		/// </summary>
		[JsonProperty("gameVersion")]
		public string GameVersion { get; set; }

		/// <summary>
		/// SortableGameVersion type
		/// </summary>
		[JsonProperty("gameVersionTypeId")]
		public int GameVersionTypeId { get; set; }

		/// <summary>
		/// Path for modpack image that has already been downloaded
		/// </summary>
		[JsonProperty("profileImagePath")]
		public string ProfileImagePath { get; set; }

		/// <summary>
		/// Id of game the modpack belongs to
		/// </summary>
		[JsonProperty("gameId")]
		public string GameId { get; set; }
	}
}
