/*
 * Makes sure the game files for one MinecraftGameInstance exist on disk. It creates the profile
 * and inherited version folders and checks or reinstalls the launcher. It then downloads the
 * version jar and json, using URLs from MinecraftVersionDatabase, only for files that are missing.
 * The jar is named after the inherited folder and saved there, while the json is named after the
 * profile version folder. Run returns null on every path.
 */
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using System;
using System.IO;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
	public class MinecraftInstallTask : BaseInstallTask
	{
		/// <summary>
		/// Supplies the version key and both folder paths used by Run.
		/// </summary>
		private readonly MinecraftGameInstance _instance;

		public MinecraftInstallTask(IInstallTask installTask, MinecraftGameInstance instance)
			: base(installTask)
		{
			_instance = instance;
		}

		public override Object Run()
		{
			Logger.Info("Verifying Minecraft version: " + _instance.GameVersion);

			SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_CreatingFolder, "Creating folder...");

			DirectoryInfo inheritsPath = new DirectoryInfo(_instance.InheritedVersionPath);
			DirectoryInfo versionPath = new DirectoryInfo(_instance.ProfileVersionPath);

			// Both folders must exist before the jar and json paths inside them are built and
			// downloaded into.
			if (!versionPath.Exists)
			{
				Logger.Info("Creating version path:" + _instance.GameVersion);
				versionPath.Create();
			}
			if (!inheritsPath.Exists)
			{
				Logger.Info("Creating inheritsPath path:" + _instance.GameVersion);
				inheritsPath.Create();
			}


			//Do some checks so we're sure our environment is sane.
			MinecraftLauncherManager.Instance.CheckInstall();
			if (!MinecraftLauncherManager.Instance.IsValid)
			{
				Logger.Info("Minecraft Launcher is invalid");
				MinecraftLauncherManager.Instance.InstallLauncher(); // this will reinstall CMCL.
				MinecraftInstanceManager.Instance.Refresh(); // since we don't know the game versions we may need to go ahead and refresh the installs
			}

			//Build file information...
			String jarFileName = Path.Combine(inheritsPath.FullName, inheritsPath.Name + ".jar");
			// A folder named V yields V/V.jar for the jar and V/V.json for the json.
			String jsonFileName = Path.Combine(versionPath.FullName, versionPath.Name + ".json");

			// When both files exist the database is never queried.
			if (File.Exists(jarFileName) && File.Exists(jsonFileName))
			{
				Logger.Info("Minecraft Version exists... skipping install.");
				return null;
			}

			//Load some information from our database...
			MinecraftGameVersion gameVersion = MinecraftVersionDatabase.Instance.GetByKey(_instance.GameVersion);
			var jarDownloadUri = new Uri(gameVersion.JarDownloadUrl);
			var jsonDownloadUri = new Uri(gameVersion.JsonDownloadUrl);

			// Each file is checked on its own, so a partial install downloads only the missing
			// file.
			if (!File.Exists(jarFileName))
			{
				SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallStep_Install_Jarfile.FormatWith(_instance.GameVersion), "Downloading jar...");
				Download(jarDownloadUri, jarFileName, null, null, 2, 1);
			}

			if (!File.Exists(jsonFileName))
			{
				SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallStep_Install_Jarfile.FormatWith(_instance.GameVersion), "Downloading json...");
				Download(jsonDownloadUri, jsonFileName, null, null, 2, 1);
			}

			return null;
		}
	}
}
