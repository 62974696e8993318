/*
 * Declares the flavor values and the detector contract that maps a game instance to a flavor, a
 * version type id and a display name.
 */
using Dratavo.Radium;

namespace Dratavo.Games.Wow
{
	internal enum FlavorType
	{
		Unknown,
		Retail,
		ClassicEra,
		ClassicCataclysm,
		ClassicMistsOfPandaria,
		ClassicTitanReforged,
		ClassicAnniversaryTheBurningCrusade,
		ClassicForever
	}
	internal interface IGameVersionFlavorDetector
	{
		FlavorType? GetGameVersionFlavor(IGameInstance gameInstance);

		int? FlavorTypeToGameVersionTypeId(FlavorType flavor);

		string GetGameVersionFlavorFriendlyName(IGameInstance gameInstance);
	}
}
