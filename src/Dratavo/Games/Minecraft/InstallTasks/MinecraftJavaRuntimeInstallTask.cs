/*
 * Downloads a Java runtime archive, extracts it, and copies the runtime into a "Jre_21" folder
 * under the configured Java runtime root. The primary source is tried first. On any exception the
 * fallback source is tried, and if that also fails the error is wrapped in an
 * InstallTaskFailedException carrying a JavaInstallFailed result. Each attempt works in its own
 * randomly named folder under the system temp path. That folder is deleted afterwards whether or
 * not the attempt succeeded.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.FenlaLia.Localization;
using Dratavo.Domain.IO;
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using Dratavo.Compression.Zip;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Radium.Minecraft;

namespace Dratavo.Games.Minecraft.InstallTasks
{
    public class MinecraftJavaRuntimeInstallTask : BaseInstallTask
    {
        /// <summary>
        /// Name of the subfolder of the attempt's temp folder that extraction writes into.
        /// </summary>
        private const string kJRETempExtractedFolder = "TempExtracted";

        /// <summary>
        /// Name of the top folder in the primary archive. Only that folder's contents are copied to
        /// the runtime folder.
        /// </summary>
        private const string kGithubJRERelativeFolderPath = "jdk-21.0.4+7-jre";

        private readonly IFileSystemService _fileSystemService;
        private readonly IFileDownloadService _fileDownloadService;

        public delegate MinecraftJavaRuntimeInstallTask Factory(IInstallTask parentInstallTask);

        public MinecraftJavaRuntimeInstallTask(IFileSystemService fileService, IFileDownloadService fileDownloadService, IInstallTask parentInstallTask) : base(parentInstallTask)
        {
            _fileSystemService = fileService;
            _fileDownloadService = fileDownloadService;
        }

        protected override async Task<object> OnRunAsync()
        {
            SetStatus("Downloading Java Runtime");
            Logger.Info("Downloading Java Runtime");

            try
            {
                //primary dist
                await DownloadFromGithub();
            }
            catch (Exception e)
            {
                Logger.Warn("Failed download and extract Java Runtime from https://github.com/adoptium/temurin21-binaries/releases/download/jdk-21.0.4%2B7/OpenJDK21U-jre_x64_linux_hotspot_21.0.4_7.tar.gz.", e);
                try
                {
                    Logger.Info("Attempting to download Java Runtime from https://cdn.example/java-dist/OpenJDK21U-jre_x64_linux_hotspot_21.0.4_7.tar.gz");
                    //fallback dist
                    await DownloadFromFallback();
                }
                catch (Exception ee)
                {
                    Logger.Error("Failed download and extract Java Runtime from https://cdn.example/java-dist/OpenJDK21U-jre_x64_linux_hotspot_21.0.4_7.tar.gz", ee);
                    // The failure result reports the configured Minecraft install root together
                    // with the JavaInstallFailed code.
                    var installResult = new MinecraftInstallCompleteEventArgs(
                        ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.InstallRoot),
                        MinecraftInstallCode.JavaInstallFailed,
                        "Could not download and extract java runtime"
                    );
                    // Only the fallback exception is wrapped; the primary exception has already
                    // been logged as a warning.
                    throw new InstallTaskFailedException(ee, installResult);
                }
            }

            return null;
        }

        private async Task DownloadFromGithub()
        {
            // A random name keeps each attempt's files apart, so leftovers from the primary
            // attempt cannot mix with the fallback attempt.
            var tempFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            tempFolder.EnsureExists();

            var tempExtractedFolder = new DirectoryInfo(Path.Combine(tempFolder.FullName, kJRETempExtractedFolder));
            tempExtractedFolder.EnsureExists();

            var extractedArtifactsToCopyFolder = new DirectoryInfo(Path.Combine(tempExtractedFolder.FullName,  kGithubJRERelativeFolderPath));
            await DownloadJRE("https://github.com/adoptium/temurin21-binaries/releases/download/jdk-21.0.4%2B7/OpenJDK21U-jre_x64_linux_hotspot_21.0.4_7.tar.gz", tempFolder, tempExtractedFolder, extractedArtifactsToCopyFolder);
        }

        private async Task DownloadFromFallback()
        {
            var tempFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            tempFolder.EnsureExists();

            // Unlike the primary path, the extract target already ends in the relative folder
            // name, and the copy source appends it again, giving TempExtracted/<name>/<name>.
            var tempExtractedFolder = new DirectoryInfo(Path.Combine(tempFolder.FullName, kJRETempExtractedFolder, kGithubJRERelativeFolderPath));
            tempExtractedFolder.EnsureExists();

            var extractedArtifactsToCopyFolder = new DirectoryInfo(Path.Combine(tempExtractedFolder.FullName, kGithubJRERelativeFolderPath));
            await DownloadJRE("https://cdn.example/java-dist/OpenJDK21U-jre_x64_linux_hotspot_21.0.4_7.tar.gz", tempFolder, tempExtractedFolder, extractedArtifactsToCopyFolder);
        }

        /// <summary>
        /// The finally block removes the temp folder even when download, extraction or copy throws.
        /// The original exception still reaches OnRunAsync, which decides whether to try the
        /// fallback.
        /// </summary>
        private async Task DownloadJRE(string downloadUrl, DirectoryInfo downloadFolder, DirectoryInfo tempExtractFolder, DirectoryInfo extractedArtifactsToCopyFolder)
        {
            try
            {
                await DownloadAndExtractJREFromUrl(downloadUrl, downloadFolder, tempExtractFolder);
                // Copying starts only after extraction has finished, so a failed download or
                // extraction leaves the runtime folder untouched.
                _fileSystemService.CopyFolder(extractedArtifactsToCopyFolder.FullName, GetJreFolder());
            }
            finally
            {
                try
                {
                    //delete temporary folder
                    _fileSystemService.DeleteFolder(downloadFolder.FullName, recursive: true);
                }
                catch (Exception e)
                {
                    // A failed cleanup is only logged, so it does not hide a successful install or
                    // replace the real error.
                    Logger.Warn("Failed cleanup " + downloadFolder.FullName, e);
                }
            }
        }

        private async Task DownloadAndExtractJREFromUrl(string javaRuntimeDownloadUrl, DirectoryInfo downloadFolder, DirectoryInfo tempExtractFolder)
        {
            var localZipFile = CreateLocalZipFile(downloadFolder, javaRuntimeDownloadUrl);
            await _fileDownloadService.DownloadAsync(new Uri(javaRuntimeDownloadUrl), localZipFile.FullName, OperationContext, null, 10);
            ExtractFileByType(localZipFile, tempExtractFolder);
        }

        /// <summary>
        /// Any existing file at the target is deleted first so the download starts from an empty
        /// path. Refresh updates the cached Exists state after the delete.
        /// </summary>
        private FileInfo CreateLocalZipFile(DirectoryInfo tempFolder, string javaRuntimeDownloadUrl)
        {
            var pathExtension = GetPathExtension(javaRuntimeDownloadUrl);
            var localZipFile = new FileInfo(Path.Combine(tempFolder.FullName, "jre" + pathExtension));
            if (localZipFile.Exists)
            {
                localZipFile.Delete();
                localZipFile.Refresh();
            }
            return localZipFile;
        }

        /// <summary>
        /// Path.GetExtension keeps only the last extension, so a name ending "_7.tar.gz" yields
        /// ".gz". This check replaces that with ".tar.gz" so the archive type is kept.
        /// </summary>
        private string GetPathExtension(string url)
        {
            var pathExtension = Path.GetExtension(url);
            if (url.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase))
            {
                pathExtension = ".tar.gz";
            }

            return pathExtension;
        }

        private void ExtractFileByType(FileInfo localZipFile, DirectoryInfo tempExtractedFolder)
        {
            SetStatus("Extracting Java Runtime");
            Logger.Info("Extracting Java Runtime " + localZipFile.Name);
            // The extension is read from the local name built by CreateLocalZipFile, for example
            // "jre.tar.gz", so it matches the downloaded URL's type.
            var pathExtension = GetPathExtension(localZipFile.FullName);

            // The ".zip" comparison is case-sensitive, while the ".tar.gz" check ignores case.
            if (pathExtension == ".zip")
            {
                ZipUtils.ExtractZipWithExecutables(localZipFile, tempExtractedFolder);
            }
            else if (pathExtension.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase))
            {
                ZipUtils.ExtractTarWithExecutables(localZipFile, tempExtractedFolder);
            }
            else
            {
                // Any other archive type throws here, and that exception follows the same path as
                // a download failure: fallback, then InstallTaskFailedException.
                throw new InvalidOperationException("Extension " + localZipFile.Extension + " is not supported");
            }
        }

        private string GetJreFolder()
        {
            // The runtime root is read from settings on every call, so a changed setting applies
            // to the next copy.
            var metadataFolder = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings).JavaRuntimeRoot;
            return Path.Combine(metadataFolder, "Jre_21");
        }
    }
}
