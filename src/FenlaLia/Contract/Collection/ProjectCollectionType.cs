namespace FenlaLia.Contract.Collection
{
	/// <summary>
	/// Kind of collection a project is installed into.
	/// </summary>
	public enum ProjectCollectionType
	{
		GameInstance = 0,
		Modpack = 1
	}
}
