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
		/// Private setters carry no JsonProperty here, unlike ProjectFileModel, so a serializer may
		/// leave them unset.
		/// </summary>
		public string GameVersion { get; private set; }
		public string GameVersionName { get; private set; }
		public int GameVersionTypeId { get; private set; }
	}
}
