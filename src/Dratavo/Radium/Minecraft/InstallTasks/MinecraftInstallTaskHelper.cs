using Dratavo.AddonService.DataModels.Client;
using Dratavo.Radium.Addons.Interfaces;
using Dratavo.Radium.Extensions;
using Autofac;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
	class MinecraftInstallTaskHelper
	{
		/// <summary>
		/// The latest Fabric API file for the instance, falling back to the default file
		/// </summary>
		/// <example>
		/// var latestFile = MinecraftInstallTaskHelper.GetLatestFabricApiFile(myInstance);
		/// </example>
		public static AddonFile GetLatestFabricApiFile(MinecraftGameInstance instance)
		{
			var addon = MinecraftAddonDatabase.Instance.GetAddonById(306612);
			MinecraftAddonDatabase.Instance.UpdateAddonFiles(addon);
			addon = MinecraftAddonDatabase.Instance.GetAddonById(306612);
		
			var latestFile = addon.ParentAddon?.GetLatestFile(instance.PreferenceReleaseType, instance.GameVersion, false, true);
			if (latestFile == null)
			{
				latestFile = addon.DefaultFile;
			}

			return latestFile;
		}
	}
}
