/*
 * An addon instance bound to a Minecraft game instance. Its constructor passes false as the base
 * class's last argument. MinecraftGameInstance casts the base GameInstance back and throws
 * InvalidCastException if it holds another type.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Radium.Addons;
using System.Xml.Serialization;

namespace Dratavo.Radium.Minecraft
{
	public class MinecraftAddonInstance : AddonInstance
	{
		/// <summary>
		/// Empty constructor for Deserialization
		/// </summary>
		public MinecraftAddonInstance() : base()
		{
		}

		public MinecraftAddonInstance(int addonID, AddonFile addonFile, MinecraftGameInstance gameInstance) :
			base(addonID, addonFile, gameInstance, false)
		{
		}

		public MinecraftGameInstance MinecraftGameInstance
		{
			get
			{
				return (MinecraftGameInstance)GameInstance;
			}
		}
	}
}
