/*
 * Static helpers that turn Minecraft game instances into models. The query methods filter
 * instances by modpack or GUID and convert them. GetMinecraftExportTree builds a file tree for one
 * instance's install folder, preselects the mods and config folders and the installed addon files,
 * and marks files that aren't available as invalid before returning the converted root. Lookup
 * failures surface as logged exceptions; creating the export folder only logs its errors.
 */
using System;
using System.Linq;
using System.IO;
using Ionic.Zip;
using Dratavo.Logging;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Games;
using Dratavo.Radium.Settings;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Minecraft.DesktopService.Extensions;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Models;
using Twitch.AddonService.DataModels.Client;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	public class MinecraftServiceUtility
	{
		private static readonly LogCategory Logger = new LogCategory("MinecraftService");
		#region Instance Request Methods
		public static MinecraftInstanceModel[] GetAllMinecraftInstances()
		{
			var allInstances = MinecraftGameInstance.GetAllInstances();
			// A null from the instance store passes through as a null array, not an empty one.
			if (allInstances == null)
			{
				return null;
			}

			return allInstances.ToMinecraftInstanceModels();
		}

		public static MinecraftInstanceModel[] GetMinecraftInstancesByModpackId(int modpackProjectId)
		{
			var modpackMinecraftInstances = MinecraftGameInstance.GetAllForModpack(modpackProjectId);
			if (modpackMinecraftInstances == null)
			{
				return null;
			}

			return modpackMinecraftInstances.ToMinecraftInstanceModels();
		}

		public static MinecraftInstanceModel[] GetMinecraftInstances(string[] guids)
		{
			// Matches on the GUID's default string form, lowercase with hyphens, so uppercase or
			// brace-wrapped entries match nothing; a null guids array throws once any instance is
			// checked.
			return GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetAllInstances().Where(i => guids.Contains(i.Guid.ToString())).ToMinecraftInstanceModels();
		}

        public static MinecraftExportItemModel GetMinecraftExportTree(string minecraftGameInstanceId)
        {
            // new Guid throws on a null or malformed id before any lookup happens.
            var instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(minecraftGameInstanceId));
            if (instance == null)
            {
                Logger.Error($"GetMinecraftExportTree(): Minecraft instance '{minecraftGameInstanceId}' not found.");
                throw new Exception("Minecraft Instance not found");
            }

            var exportTree = MinecraftExportSelectionModel.BuildTree(instance.InstallPath);
            var rootNode = exportTree.FirstOrDefault();
            if (rootNode == null)
            {
                Logger.Warn("GetMinecraftExportTree(): No files/folders in export source.");
                throw new Exception("No files or folders found in export source.");
            }

            // Select mods and config by default
            var modsNode = rootNode.Children.SelectNestedChildren(t => t.Children).FirstOrDefault(t => t.Name == "mods");
            if (modsNode != null)
            {
                modsNode.IsSelected = true;
                modsNode.SelectChildren(true);
            }

            var configNode = rootNode.Children.SelectNestedChildren(t => t.Children).FirstOrDefault(t => t.Name == "config");
            if (configNode != null)
            {
                configNode.IsSelected = true;
                configNode.SelectChildren(true);
            }

            instance.UpdateInstalledFileAvailability();
            foreach (var installedAddonLocal in instance.InstalledAddons)
            {
                var file = installedAddonLocal.InstalledFile;
                if (file == null)
	                continue;
                
                // The path is rebuilt from the addon's folder and on-disk file name and must equal
                // a node's Path exactly; SingleOrDefault throws if two nodes share that path.
                var filePath = Path.Combine(installedAddonLocal.FullPath.ToString(), file.FileNameOnDisk);
                var fileNode = rootNode.Children.SelectNestedChildren(t => t.Children).SingleOrDefault(t => t.Path == filePath);
                if (fileNode == null)
	                continue;
                
                fileNode.IsSelected = true;
                // A node is disabled only when its category section id is 6 and its file is
                // available; an unavailable file stays enabled but is marked invalid below.
                fileNode.IsDisabled = installedAddonLocal.CategorySection.Id == 6 && file.IsAvailable;
                fileNode.IsValid = file.IsAvailable;
            }

            EnsureExportFolder();

            // The root is valid only if no node in the tree is invalid
            rootNode.IsValid = rootNode.Children.SelectNestedChildren(t => t.Children).Count(c => c.IsValid == false).Equals(0);

            return rootNode.ToMinecraftExportItemModel();
        }

        /// <summary>
        /// Creates the configured export root if it is missing; a null setting creates nothing, and
        /// any exception is logged and swallowed so the export tree is still returned.
        /// </summary>
        private static void EnsureExportFolder()
        {

            try
            {
                var exportRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ExportRoot);
                if (exportRoot == null)
                    return;

                if (!Directory.Exists(exportRoot))
                {
                    Directory.CreateDirectory(exportRoot);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

		#endregion
	}
}
