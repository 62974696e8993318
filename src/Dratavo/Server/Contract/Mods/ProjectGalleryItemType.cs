namespace Dratavo.Server.Contract.Mods
{
	/// <summary>
	/// Kind of a project's gallery item.
	/// </summary>
	public enum ProjectGalleryItemType
	{
		Image = 1,
		Video = 2
	}
}
