/*
 * Exposes InstalledAddonDatabase.Instance through a static property whose value is read once, in
 * the static constructor, and then returned unchanged.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Radium.Addons;

namespace Dratavo.Radium.Minecraft
{
	public class MinecraftAddonDatabase : Dratavo.Common.Base.BaseClass
	{
		private static readonly InstalledAddonDatabase _instance;
		static MinecraftAddonDatabase()
		{
			_instance = InstalledAddonDatabase.Instance;
		}

		public static InstalledAddonDatabase Instance
		{
			get
			{
				return _instance;
			}
		}
	}
}
