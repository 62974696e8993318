/*
 * One flavor's record: its name, the name shown to users, its FlavorType and the numeric version
 * type id stored on game instances.
 */
namespace Dratavo.Games.Wow.Versions
{
	internal class GameFlavor
	{
		public string Name { get; private set; }

		public string FriendlyName { get; private set; }

		public FlavorType FlavorType { get; private set; }

		public int GameVersionTypeId { get; private set; }

		public GameFlavor(string name, string friendlyName, FlavorType flavorType, int gameVersionTypeId)
		{
			Name = name;
			FriendlyName = friendlyName;
			FlavorType = flavorType;
			GameVersionTypeId = gameVersionTypeId;
		}
	}
}
