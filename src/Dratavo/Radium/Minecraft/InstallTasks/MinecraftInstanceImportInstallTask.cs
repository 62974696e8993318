/*
 * Imports an exported modpack zip as a new Minecraft game instance. Run unzips the source into a
 * temp folder, steps into a single wrapping subfolder if there is one, loads manifest.json, then
 * runs a child profile install task to create the instance before running the installer that
 * ModpackInstallerProvider picks for it. The steps share state through fields: FindExportedFolder
 * may repoint _tempFolder, and DoProfileInstall must set _instance before Run uses it. On failure
 * any instance already created is deleted, and DoCleanup runs in the finally block whatever the
 * outcome.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Ionic.Zip;
using Newtonsoft.Json;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.FenlaLia.Localization;
using Dratavo.Radium.Addons.Interfaces;
using Dratavo.Radium.Caches.Managers;
using Dratavo.Radium.Caching.Interfaces.ApiClient;
using Dratavo.Radium.Caching.Interfaces.Client;
using Dratavo.Radium.ClientToken;
using Dratavo.Radium.Common;
using Dratavo.Radium.DesktopService.Features.Mods.Events;
using Dratavo.Radium.Helpers;
using Dratavo.Radium.Helpers.Models;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.InstallManagement.Zip;
using Dratavo.Radium.Interop;
using Dratavo.Radium.Minecraft.DesktopService;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.Events;
using Dratavo.Radium.Minecraft.Installers;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Minecraft.ServiceClients;
using Dratavo.Radium.Minecraft.Utility;
using Dratavo.Radium.Mods;
using Dratavo.Radium.Mods.Client.Processes;
using Dratavo.Radium.Mods.Interfaces;
using Dratavo.Radium.Networking;
using Dratavo.Common.Base;
using Dratavo.Common.Enumerations;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Mods.Requests;
using L = Dratavo.FenlaLia.Localization.Dratavo_Radium_Localization_L;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
	public class MinecraftInstanceImportInstallTask : BaseModpackInstallTask
	{
		private readonly FileInfo _source;
		private readonly IProfileImageService _profileImageService;
		/// <summary>
		/// Not readonly because FindExportedFolder can replace it with the inner folder that
		/// actually holds the export.
		/// </summary>
		private DirectoryInfo _tempFolder;
		private MinecraftGameInstance _instance;
		private MinecraftModpackManifest _manifest;

		/// <summary>
		/// Task constructor for importing a modpack
		/// </summary>
		/// <param name="profileImageService">The provider for profile images</param>
		/// <param name="fileName">The filename of the zip file to extract</param>
		public MinecraftInstanceImportInstallTask(IProfileImageService profileImageService, string fileName) : base(null)
		{
			_source = new FileInfo(fileName);
			_tempFolder = new DirectoryInfo(Dratavo.Radium.Utility.GetNextTempFolder());
			_profileImageService = profileImageService;
		}

		/// <inheritdoc />
		public override object Run()
		{
			try
			{
				// Subscribed before any other step so the completion handler is attached even if a
				// later step throws.
				RootInstallTask.Completed += OnCompleted;
				Logger.Info($"Starting import of modpack at {_source.FullName}");
				Unzip(_source, _tempFolder);
				// Must run before the manifest path is built, since manifest.json may sit one
				// level down inside a wrapping folder.
				FindExportedFolder();
				var manifestName = Path.Combine(_tempFolder.FullName, "manifest.json");
				_manifest = Models.Manifest.LoadFile<MinecraftModpackManifest>(manifestName);
				// A manifest without a ProjectID passes 0 here.
				DoProfileInstall(_manifest.ProjectID.GetValueOrDefault());

				// set the modpack project for the instance
				_instance.InstallToken = Token;
				Token.IsActive = true; // restore active
				// Only a manifest with a project ID sets ModpackProjectID; otherwise the instance
				// keeps whatever value it already has.
				if (_manifest.ProjectID.HasValue)
				{
					_instance.ModpackProjectID = _manifest.ProjectID.Value;
				}

				// save the export-derived values to disk
				_instance.SaveToDisk();

				// get the install and configure requisite components
				var installer = ModpackInstallerProvider.GetProvider(this, _instance, _tempFolder);
				RunChild(installer);

				// Runs after the installer, so files it adds are also subject to removal.
				_instance.RemoveBlacklistedFiles();

				// mark installation as completed
				_instance.Initialize(false);
				_instance.SaveToDisk();

				Token.IsActive = false;

				return _instance;
			}
			catch (InstallTaskCancelledException)
			{
				if (_instance != null)
				{
					MinecraftInstanceManager.Instance.Delete(_instance, null, true);
				}
				// Rethrown unchanged so a cancellation keeps its own type rather than being
				// wrapped as a general failure below.
				throw;
			}
			catch (InstallTaskFailedException)
			{
				if (_instance != null)
				{
					MinecraftInstanceManager.Instance.Delete(_instance, null, true);
				}
				// Already-wrapped failures, such as CannotCreateGameInstance from
				// DoProfileInstall, keep their specific event args.
				throw;
			}
			catch (Exception ex)
			{
				if (_instance != null)
				{
					MinecraftInstanceManager.Instance.Delete(_instance, null, true);
				}
				// Any other exception becomes GeneralFailure, carrying the original message.
				throw new InstallTaskFailedException(ex, new MinecraftInstanceImportCompletedEventArgs(null, ModpackImportCode.GeneralFailure, ex.Message));
			}
			finally
			{
				DoCleanup();
			}
		}

		/// <summary>
		/// Assert and correct the Source folder
		/// </summary>
		/// <remarks>
		/// Minecraft exports occasionally include an extra "sub-folder" wrapping all the actual export files.
		/// </remarks>
		private void FindExportedFolder()
		{
			var files = _tempFolder.GetFiles();
			// "__MACOSX" folders are ignored. For example, a root holding no files plus the
			// folders "Pack" and "__MACOSX" counts as one folder, so _tempFolder becomes "Pack".
			var folders = _tempFolder.GetDirectories().Where(dir => dir.Name != "__MACOSX").ToArray();
			// Any loose file at the root means the export is not wrapped, and the folder is left
			// as it is.
			if (files.Length == 0 && folders.Length == 1)
			{
				_tempFolder = folders[0];
			}
		}

		private void DoProfileInstall(int projectId)
		{
			var loader = ModLoaderDatabase.Instance.ConvertFromManifestModLoader(_manifest);

			var profileInstall = new ProfileInstallTask(this, _profileImageService, _manifest.Name, _manifest.Author,
				_manifest.Minecraft.Version, loader, projectId: projectId);
			// The as cast yields null if the child returns anything other than a
			// MinecraftGameInstance, which the check below turns into a CannotCreateGameInstance
			// failure.
			_instance = RunChild(profileInstall) as MinecraftGameInstance;
			if (_instance == null)
			{
				var innerException = new Exception("Could not create MinecraftGameInstance");
				var error = new MinecraftInstanceImportCompletedEventArgs(null, ModpackImportCode.CannotCreateGameInstance);
				throw new InstallTaskFailedException(innerException, error);
			}

			Logger.Info($"Profile created at {_instance.InstallPath}");
		}

		private void DoCleanup()
		{
			// _tempFolder may be the inner folder chosen by FindExportedFolder at this point.
			if (_tempFolder != null && Directory.Exists(_tempFolder.FullName))
			{
				SetStatus(L.Addon_InstallTask_Status_DeletingTempFolder, "Deleting temp folder...");
				DeleteFolder(_tempFolder);
			}
		}

		private void OnCompleted(InstallTaskCompletedEventArgs args)
		{
			// The null-conditional on _instance lets the event be raised when the failure happened
			// before the profile was created; the message is an empty string when there is no
			// exception.
			MinecraftPubSub.RaiseMinecrafInstanceTaskCompleted(this, new MinecraftInstanceTaskCompletedEventArgs(args.Reason, args.Exception?.Message ?? String.Empty, _instance?.Guid.ToString(), InstallTaskErrorReason.None, nameof(MinecraftInstanceImportInstallTask), false));
		}
	}
}
