namespace Dratavo.TechService.Modpacks {
	/// <summary>
	/// Defines a delegate that represents a method that creates ModpackInstances from a ViewModel.
	/// </summary>
	/// <param name="gameTypeID">ID number of the game this modpack belongs to.</param>
	/// <param name="name">Name of the modpack instance.</param>
	/// <param name="installPath">Path of the modpack instance on your drive.</param>
	public delegate Dratavo.Domain.Modpacks.ModpackInstance CreateModpackInstanceDelegate(int gameTypeID, string name, string installPath);
}
