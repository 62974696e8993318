/*
 * Patches specific old Forge builds. GetJarPath maps a build number to the expected jar under the
 * configured Minecraft library root. InjectAsync extracts an embedded zip named after the build
 * into a temporary folder and unpacks it there. It then injects the build-named subfolder into the
 * jar, clears the jar's META-INF and deletes the temporary folder.
 */
using Dratavo.Radium.InstallManagement;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.InstallTasks.McLaunch
{
    public static class ForgeHotfix
    {
        public static string GetJarPath(string build)
        {
            var libRootPath = ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.LibraryRoot, null);

            switch (build)
            {
                // Only builds "965", "1147" and "1208" map to a path; any other build returns
                // null.
                case "965":
                    return Path.Combine(libRootPath, "net\\minecraftforge\\minecraftforge\\9.11.1.965\\minecraftforge-9.11.1.965.jar");
                case "1147":
                    return Path.Combine(libRootPath, "net\\minecraftforge\\forge\\1.7.2-10.12.2.1147\\forge-1.7.2-10.12.2.1147.jar");
                case "1208":
                    return Path.Combine(libRootPath, "net\\minecraftforge\\forge\\1.7.10-10.13.0.1208\\forge-1.7.10-10.13.0.1208.jar");
                default:
                    return null;
            }
        }

        public static async Task InjectAsync(string path, string build)
        {
            try
            {
                // A missing jar is not treated as an error; nothing is patched.
                if (!File.Exists(path))
                {
                    return;
                }

                var tempFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                tempFolder.Create();

                var filename = $"{build}.zip";
                // First throws if no embedded resource name contains "<build>.zip" (for example
                // "1147.zip"); the catch below reports that as CannotModifyJar.
                var resource = ResourceHelper.GetResourceNames().First(r => r.Contains(filename));
                var resourcePath = Path.Combine(tempFolder.FullName, filename);
                ResourceHelper.ExtractResourceFile(resource, resourcePath);

                await UnzipFileInstallTask.Create(null, new FileInfo(resourcePath), tempFolder).RunImmediatelyAsync();

                // The unpacked zip is expected to hold a top-level folder named after the build.
                JarHelper.InjectFolder(path, Path.Combine(tempFolder.FullName, build));
                JarHelper.ClearMetaInf(path);

                await DeleteFolderInstallTask.Create(null, tempFolder, null, false).RunImmediatelyAsync();
            }
            catch (Exception e)
            {
                // Every failure, including a missing resource, surfaces as a CannotModifyJar
                // install failure.
                throw new InstallTaskFailedException(e, LaunchMinecraftTaskFailureReason.CannotModifyJar, "Failed to inject forge patch!");
            }
        }
    }
}
