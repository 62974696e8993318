using Newtonsoft.Json;

namespace FenlaLia.Contract.Modpacks
{
	/// <summary>
	/// Public parameterless constructor allows deserialization; GameVersionTypeId is then 0 until
	/// set.
	/// </summary>
	public class SortableGameVersionModel
	{
		public SortableGameVersionModel()
		{
		}

		public SortableGameVersionModel( string gameVersion, string gameVersionName, int gameVersionTypeId)
		{
			GameVersion = gameVersion;
			GameVersionName = gameVersionName;
			GameVersionTypeId = gameVersionTypeId;
		}

		/// <summary>
		/// Private setters carry JsonProperty, as in ProjectFileModel, so a serializer can fill them.
		/// </summary>
		[JsonProperty]
		public string GameVersion { get; private set; }
		[JsonProperty]
		public string GameVersionName { get; private set; }
		[JsonProperty]
		public int GameVersionTypeId { get; private set; }
	}
}
