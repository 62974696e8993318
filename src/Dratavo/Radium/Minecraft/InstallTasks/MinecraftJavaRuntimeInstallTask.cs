/*
 * Installs the Java runtime for the native launcher. Run fetches a runtime manifest, deserializes
 * it, hands it to DoInstall, then calls JavaFinder.Refresh. GetRuntimeManifest makes two requests:
 * an index keyed by runtime folder name, then the manifest that index points to.
 * GetJRESubFolderName picks both that key and the install subfolder under RuntimeRoot.
 */
using System;
using System.IO;
using System.Linq;
using Dratavo.Common.Enumerations;
using Dratavo.Logging;
using Dratavo.Radium.DesktopService.Features.Mods.Settings.Minecraft;
using Dratavo.Radium.Helpers;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.InstallManagement.Zip;
using Dratavo.Radium.Minecraft.Events;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Minecraft.Utility;
using Dratavo.Radium.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
	public class MinecraftJavaRuntimeInstallTask : BaseInstallTask
	{
		const string kJREx64SubFolder = "jre-x64";
		const string kJREx86SubFolder = "jre-x86";

		public MinecraftJavaRuntimeInstallTask(IInstallTask parentInstallTask) : base(parentInstallTask)
		{ }

		public override object Run()
		{
			Token.StatusTitle = "Installing Java Runtime";

			Logger.Info("Getting java runtime manifest from Mojang");
			var runtimeManifest = GetRuntimeManifest();

			MinecraftJavaRuntimeManifest manifest;
			try
			{
				// Only JsonSerializationException is mapped to ManifestFormatError; any other
				// exception from this call leaves Run unwrapped.
				manifest = JsonConvert.DeserializeObject<MinecraftJavaRuntimeManifest>(runtimeManifest);
			}
			catch (JsonSerializationException errorDeserializing)
			{
				var errorInfo = new MinecraftInstallCompleteEventArgs(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot), MinecraftInstallCode.ManifestFormatError, "Minecraft native launcher runtime manifest not in expected format");
				throw new InstallTaskFailedException(errorDeserializing, errorInfo);
			}

			Logger.Info("Installing java runtime for Minecraft native launcher");
			DoInstall(manifest);

			JavaFinder.Refresh();

			return null;
		}

		public static string GetRuntimeManifest()
		{
			try
			{
				using (var wc = new WebClientWithTimeout(10))
				{
					const string kLauncherRuntimeMetaUrl = "https://launchermeta.mojang.com/v1/products/launcher/d03cf0cf95cce259fa9ea3ab54b65bd28bb0ae82/windows-x86.json";

					var runtimeMetaTxt = wc.DownloadString(kLauncherRuntimeMetaUrl);
					var runtimeMeta = JObject.Parse(runtimeMetaTxt);

					string subfolder = GetJRESubFolderName();
					// The first array entry under the folder key supplies manifest.url; a missing
					// key or empty array throws, and the catch below reports it as
					// ManifestDownloadError.
					string manifestUrl = (string)runtimeMeta[subfolder][0]["manifest"]["url"];

					return wc.DownloadString(manifestUrl);
				}
			}
			catch (Exception exception)
			{
				var errorInfo = new MinecraftInstallCompleteEventArgs(ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot), MinecraftInstallCode.ManifestDownloadError, "Could not get native launcher runtime manifest");
				throw new InstallTaskFailedException(exception, errorInfo);
			}
		}

		public void DoInstall(MinecraftJavaRuntimeManifest manifest)
		{
			string runtimeFolder = GetJreRuntimeFolder();

			// Only entries typed "file" are fetched; other types are skipped and left out of the
			// total.
			var files = manifest.Files.Where(f => f.Value.Type == "file").ToArray();

			int fileNum = 0;
			foreach (var file in files)
			{
				// The counter is shown before the increment, so with 3 files the status reads 0 of
				// 3, 1 of 3, then 2 of 3.
				SetStatus($"Fetching java runtime file {fileNum} of {files.Length}", "Fetching {count} of {files.Length}...");
				fileNum++;

				var installTarget = new FileInfo(System.IO.Path.Combine(runtimeFolder, file.Key));
				// A key such as ../x resolves outside the runtime folder, so it is logged and
				// skipped instead of written.
				if (!IsWithinFolder(runtimeFolder, installTarget.FullName))
				{
					Logger.Warn($"Skipping java runtime file outside of runtime folder: {file.Key}");
					continue;
				}

				// The compressed form is used when offered; it goes to a uniquely named temp file
				// and is extracted to the target.
				if (file.Value.Downloads.Lzma != null)
				{
					Uri uri = file.Value.Downloads.Lzma.Url;

					var zippedTemp = new FileInfo(System.IO.Path.Combine(Dratavo.Radium.Utility.TempPath, Dratavo.Radium.Utility.UniqueNumber.ToString()) + ".lzmh");
					Download(uri, zippedTemp.FullName);
					ZipUtils.ExtractLzma(zippedTemp, installTarget);
				}
				else
				{
					Uri uri = file.Value.Downloads.Raw.Url;
					Download(uri, installTarget.FullName);
				}

				// Exec-mode errors are only logged, so the remaining files are still processed.
				try
				{
					AssureUnixExecMode(file.Value, installTarget);
				}
				catch (Exception ex)
				{
					Logger.Error("Failed handling exec flags", ex);
				}
			}
		}

		private static void AssureUnixExecMode(MinecraftJavaRuntimeManifest.FileItem file, FileInfo installTarget)
		{
		}

		private static bool IsWithinFolder(string folder, string path)
		{
			// The appended separator stops a sibling such as jre-x64-old from matching jre-x64 as
			// a prefix. Case is ignored.
			var root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
			return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		private static string GetJRESubFolderName()
		{
			// Uses the operating system's bitness, so a 32-bit process on a 64-bit system still
			// gets jre-x64.
			return Environment.Is64BitOperatingSystem ? kJREx64SubFolder : kJREx86SubFolder;
		}

		private static string GetJreRuntimeFolder()
		{
			string versionRoot = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings).RuntimeRoot;

			var subfolder = GetJRESubFolderName();
			return System.IO.Path.Combine(versionRoot, subfolder);
		}
	}
}
