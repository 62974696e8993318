/*
 * Replaces each character that IsNonLatinChar flags with an underscore, so length and positions
 * stay the same; null or empty names come back unchanged.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Extensions;

namespace Dratavo.Games.Minecraft.Modpack
{
	internal class ModpackNameSanitizer: IConcreteModpackNameSanitizer
	{
		public GameId GameId => GameId.Minecraft;

		public string Sanitize(string name)
		{
			if(string.IsNullOrEmpty(name))
			{
				return name;
			}

			var result = name.ToCharArray();

			for(var i = 0; i < result.Length; i++) {
				if(result[i].IsNonLatinChar())
				{
					result[i] = '_';
				}
			}

			return new string(result);
		}
	}
}
