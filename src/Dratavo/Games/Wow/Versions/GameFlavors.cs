/*
 * Fixed table of known flavors, looked up by FlavorType or by version type id. Both lookups return
 * null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Games.Wow.Versions
{
	internal static class GameFlavors
	{
		/// <summary>
		/// Every FlavorType except Unknown has one entry. Version type ids must be unique, because
		/// the ToDictionary below throws on a duplicate key during type initialization and the
		/// class would then be unusable.
		/// </summary>
		private static readonly Dictionary<FlavorType, GameFlavor> kGameFlavors = new Dictionary<FlavorType, GameFlavor>
		{
			{
				FlavorType.Retail,
				new GameFlavor("Retail", "Retail", FlavorType.Retail, 517)
			},
			{
				FlavorType.ClassicEra,
				new GameFlavor("Classic Era", "Classic", FlavorType.ClassicEra, 67408)
			},
			{
				FlavorType.ClassicCataclysm,
				new GameFlavor("Cataclysm Classic", "Cataclysm Classic", FlavorType.ClassicCataclysm, 77522)
			},
			{
				FlavorType.ClassicMistsOfPandaria,
				new GameFlavor("MoP Classic", "MoP Classic", FlavorType.ClassicMistsOfPandaria, 79434)
			},
			{
				FlavorType.ClassicTitanReforged,
				new GameFlavor("Titan Reforged Classic", "Titan Reforged Classic", FlavorType.ClassicTitanReforged, 81212)
			},
			{
				FlavorType.ClassicAnniversaryTheBurningCrusade,
				new GameFlavor("BCC Anniversary", "BCC Anniversary", FlavorType.ClassicAnniversaryTheBurningCrusade, 73246)
			},
			{
				FlavorType.ClassicForever,
				new GameFlavor("Forever", "Forever", FlavorType.ClassicForever, 88568)
			}
		};

		/// <summary>
		/// Example: 67408 gives the Classic Era flavor, whose friendly name is "Classic".
		/// </summary>
		private static readonly Dictionary<int, GameFlavor> kGameVersionTypeIdToFlavor = kGameFlavors.Values.ToDictionary((GameFlavor f) => f.GameVersionTypeId);

		/// <summary>
		/// Keyed by each flavor's own FlavorType property, not by the key of the table above.
		/// </summary>
		private static readonly Dictionary<FlavorType, GameFlavor> kFlavorTypeToFlavor = kGameFlavors.Values.ToDictionary((GameFlavor f) => f.FlavorType);

		public static GameFlavor GetByGameVersionTypeId(int gameVersionTypeId)
		{
			if (!kGameVersionTypeIdToFlavor.TryGetValue(gameVersionTypeId, out var value))
			{
				return null;
			}
			return value;
		}

		public static GameFlavor GetByFlavorType(FlavorType flavorType)
		{
			if (!kFlavorTypeToFlavor.TryGetValue(flavorType, out var value))
			{
				return null;
			}
			return value;
		}
	}
}
