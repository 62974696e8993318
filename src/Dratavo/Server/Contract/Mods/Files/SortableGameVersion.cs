/*
 * One game version entry with a version string, a display name and a numeric type id, read from
 * and written to JSON by key.
 */
using Newtonsoft.Json;

namespace Dratavo.Server.Contract.Mods.Files
{
	public class SortableGameVersion
	{
		[JsonProperty("gameVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string GameVersion { get; set; }

		[JsonProperty("gameVersionName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string GameVersionName { get; set; }

		/// <summary>
		/// An int, so a payload without "gameVersionTypeId" reads as 0.
		/// </summary>
		[JsonProperty("gameVersionTypeId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int GameVersionTypeId { get; set; }

		public SortableGameVersion()
		{
		}
	}
}
