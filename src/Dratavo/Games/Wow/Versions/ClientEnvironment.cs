/*
 * Read-only record of one client environment, holding its names, folder name, branch tag and
 * flavor. The repository returns these from branch and folder lookups.
 */
namespace Dratavo.Games.Wow.Versions
{
	internal class ClientEnvironment
	{
		public string Name { get; private set; }

		public string FriendlyName { get; private set; }

		public string Path { get; private set; }

		public string Branch { get; private set; }

		public GameFlavor Flavor { get; private set; }

		public ClientEnvironment(string name, string friendlyName, string path, string branch, GameFlavor flavor)
		{
			Name = name;
			FriendlyName = friendlyName;
			Path = path;
			Branch = branch;
			Flavor = flavor;
		}
	}
}
