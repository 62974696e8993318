/*
 * Decides whether a migration changed an instance's flavor by comparing version type ids.
 */
using System.Collections.Generic;
using Dratavo.Domain.Games.Instance;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.IO;
using Dratavo.Domain.Settings;
using Dratavo.Radium;

namespace Dratavo.Games.Wow
{
	internal static class PatchHelper
	{
		public static bool CheckIsFlavorConverted(IGameInstance prevInstance, IGameInstance newInstance)
		{
			int? prevGameVersionTypeId = prevInstance.GameVersionTypeId;
			int? newGameVersionTypeId = newInstance.GameVersionTypeId;
			// Equal ids, including both null, mean no change, and a previous null never counts.
			// Null to 517 gives false; 517 to 67408, or 517 to null, gives true.
			if (prevGameVersionTypeId.GetValueOrDefault() == newGameVersionTypeId.GetValueOrDefault() && prevGameVersionTypeId.HasValue == newGameVersionTypeId.HasValue)
			{
				return false;
			}
			if (!prevInstance.GameVersionTypeId.HasValue)
			{
				return false;
			}
			
			return true;
		}
	}
}
