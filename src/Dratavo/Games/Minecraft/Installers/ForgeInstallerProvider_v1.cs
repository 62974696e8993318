/*
 * Installs a Forge modloader for a game instance in three ordered steps run through a shared
 * serial queue. First it fetches the modloader jar, then each library listed in the install
 * profile, then it runs the base class post-install tasks. The constructor parses the modloader's
 * version JSON into that profile and fixes the jar destination. Files already on disk are skipped,
 * so a rerun only fetches what is missing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Common.Extensions;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Games.Minecraft.DesktopService.Extensions;
using Dratavo.Games.Minecraft.Models;
using Dratavo.Games.Minecraft.Models.ModLoader.Forge;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Games.Minecraft.Installers
{
	public class ForgeInstallerProvider_v1 : ForgeProviderBase
	{
		/// <summary>
		/// As an Autofac delegate factory, callers pass these three arguments and the container
		/// supplies the remaining constructor services.
		/// </summary>
		public delegate ForgeInstallerProvider_v1 Factory(IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance);

		private readonly ForgeInstallProfileVersionInfo _installProfile;

		private readonly string _jarDestinationPath;

		private readonly ModLoader.IForgeSerialExecutionQueue _forgeSerialExecutionQueue;

		private readonly IFileDownloadService _fileDownloadService;

		private readonly IFakeLuxorProjectDownloadService _fakeLuxorProjectDownloadService;

		public override bool IsPrimary => true;

		public override string GetProfileName() => string.Format("{0}", _modloader.Name);

		public ForgeInstallerProvider_v1(ModLoader.IForgeSerialExecutionQueue forgeSerialExecutionQueue, IFakeLuxorProjectDownloadService fakeLuxorProjectDownloadService, IFileDownloadService fileDownloadService, IInstallTask rootInstallTask, MinecraftModLoaderVersion modLoader, MinecraftGameInstance instance)
			: base(fileDownloadService, rootInstallTask, modLoader, instance)
		{
			// An empty version JSON would leave no install profile to read libraries from, so
			// construction fails at once.
			if (modLoader.VersionJson.IsNullOrEmpty())
			{
				throw new ArgumentNullException("modLoader.VersionJson");
			}
			string versionJsonText = modLoader.VersionJson.FixBadCdnDomain();
			_installProfile = JsonConvert.DeserializeObject<ForgeInstallProfileVersionInfo>(versionJsonText);
			_fakeLuxorProjectDownloadService = fakeLuxorProjectDownloadService;
			// The libraries location is a format string filled in with the configured install
			// root, then joined with the modloader's file name.
			_jarDestinationPath = Path.Combine(modLoader.LibrariesInstallLocation.FormatWith(ElectronSettingsManager.Instance.GetSetting((ElectronSettings s) => s.MinecraftSettings.InstallRoot)), modLoader.Filename);
			_forgeSerialExecutionQueue = forgeSerialExecutionQueue;
			_fileDownloadService = fileDownloadService;
		}

		protected override async Task<object> OnRunAsync()
		{
			SetStatus("Preparing for " + _modloader.Name + " modloader installation...", "Preparing for modloader installation...");
			// The steps are awaited one after another inside a single queued delegate, which also
			// receives the operation's cancellation token.
			await _forgeSerialExecutionQueue.RunAsync(async delegate
			{
				await InstallModLoaderAsync();
				await InstallLibsAsync();
				await DoPostInstallTasksAsync();
			}, base.OperationContext.CancellationToken.GetCancellationTokenObject());
			return null;
		}

		private async Task InstallModLoaderAsync()
		{
			if (File.Exists(_jarDestinationPath))
			{
				return;
			}
			SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallStep_Downloading_Modloader.FormatWith(_modloader.Name), "Downloading modloader...");
			string urlText = _modloader.DownloadUrl.FixBadCdnDomain();
			await _fileDownloadService.DownloadAsync(new Uri(urlText, UriKind.Absolute), DownloadFilePath, base.OperationContext);
			FileInfo downloadedFile = new FileInfo(DownloadFilePath);
			FileInfo destinationFile = new FileInfo(_jarDestinationPath);
			// The destination is checked again after the download. If it now exists, the
			// downloaded file stays where it is and is not moved over it.
			if (destinationFile.Exists)
			{
				return;
			}
			if (destinationFile.Directory != null && !destinationFile.Directory.Exists)
			{
				destinationFile.Directory.Create();
			}
			SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_InstallingMask.FormatWith(_modloader.Name), "Installing modloader...");
			downloadedFile.MoveTo(destinationFile.FullName);
		}

		private async Task InstallLibsAsync()
		{
			// The total counts every library with a URL, including the Forge entries skipped
			// below, and the counter still advances for those. For example, with five such
			// libraries of which one is Forge, four status messages appear and the counter reaches
			// five.
			int totalFileCount = _installProfile.Libraries.Where((ForgeInstallProfileLibrary l) => !l.Url.IsNullOrEmpty()).ToList().Count;
			int counter = 0;
			bool downloaded = false;
			foreach (ForgeInstallProfileLibrary lib in _installProfile.Libraries.Where((ForgeInstallProfileLibrary l) => !l.Url.IsNullOrEmpty()))
			{
				counter++;
				MavenPackageString libPackage = new MavenPackageString(lib.Name);
				// Package names are compared exactly, so a group name with different casing is not
				// skipped.
				if (libPackage.Package.Equals("net.minecraftforge") || libPackage.Package.Equals("net.forge"))
				{
					continue;
				}
				string libFilename = libPackage.GetFileName();
				SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_InstallLibraryMask.FormatWith(_modloader.Name, counter, totalFileCount, libFilename), "Installing libraries...");
				// RelativeUrl is resolved against the library's base URL by standard Uri rules, so
				// a base URL without a trailing slash loses its last path segment.
				Uri url = new Uri(new Uri(lib.Url, UriKind.Absolute), libPackage.RelativeUrl);
				string text = Path.Combine(libPackage.LibPath, libPackage.GetFileName());
				if (File.Exists(text))
				{
					Logger.Debug("Library exists, skipping", text);
					continue;
				}
				await _fileDownloadService.DownloadAsync(url, text, base.OperationContext);
				downloaded = true;
			}
			// The follow-up call runs only when this run actually downloaded at least one library.
			if (downloaded)
			{
				await TryFakeDownloadLuxorAsync(_fakeLuxorProjectDownloadService, _instance);
			}
			SetStatus(Dratavo_Radium_Localization_L.Minecraft_InstallTask_Step_FinalizingMask.FormatWith(_modloader.Name), "Finalizing...");
			// The version JSON is written to the instance on every run, even when every file
			// already existed.
			File.WriteAllText(_instance.MinecraftVersionJson, Modloader.VersionJson);
		}
	}
}
