/*
 * Tests MinecraftGameInstance's version file paths, default subfolders and modloader changes, a
 * modpack update in place, and the retry flag for failed operations. Also covers the vanilla
 * launcher_profiles.json profile and the launcher's download and offline validity, all on a
 * temporary Minecraft root. The constructor swaps the static ElectronSettingsManager and
 * BadServiceLocator, giving the locator mocked mapper and event bus and a task manager provider
 * that returns nulls. Dispose restores both and deletes the root. The constructor creates
 * InstallRoot but no instance folders, so tests that need those create them.
 */
using System;
using System.IO;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft;
using Dratavo.Games.Minecraft.Launcher.Profiles;
using Dratavo.Radium.Core;
using Dratavo.Radium.InstallManagement;
using Dratavo.TechService.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.Tests.Minecraft
{
    /// <summary>
    /// An instance's folders under the Minecraft root setting, and the launch profile written
    /// into launcher_profiles.json, on folders the tests create.
    /// </summary>
    [Collection(nameof(MinecraftRulesTests))]
    public class MinecraftInstanceTests : IDisposable
    {
        /// <summary>
        /// A new class instance per test gives each test its own root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mc-root-" + Guid.NewGuid().ToString("N"));
        private readonly MinecraftSettings _settings;
        private readonly ElectronSettingsManager _previous = ElectronSettingsManager.Instance;
        private readonly BadServiceLocator _previousLocator = BadServiceLocator.Instance;

        /// <summary>An instance only keeps a reference to the Minecraft task manager.</summary>
        private class TaskManagers : IInstallTaskManagerProvider
        {
            /// <summary>
            /// Both managers are null; nothing in these tests runs tasks through them.
            /// </summary>
            public InstallTaskManager AddonInstallTaskManager => null;
            public InstallTaskManager MinecraftInstallTaskManager => null;
        }

        public MinecraftInstanceTests()
        {
            _settings = new MinecraftSettings { MinecraftRoot = _root };
            var manager = new ElectronSettingsManager();
            manager.UpdateSettings(new ElectronSettings { MinecraftSettings = _settings });
            ElectronSettingsManager.SetInstance(manager);
            BadServiceLocator.SetInstance(new BadServiceLocator(new Moq.Mock<Dratavo.Model.Mapping.IModelMapper>().Object, new Moq.Mock<Dratavo.Domain.Events.IEventBusService>().Object, null, null, null, null, new TaskManagers(), null, null, null, null));
            // Created up front because the launcher profile and launcher binary tests write
            // straight into it.
            Directory.CreateDirectory(_settings.InstallRoot);
        }

        public void Dispose()
        {
            ElectronSettingsManager.SetInstance(_previous);
            BadServiceLocator.SetInstance(_previousLocator);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void Instance_VersionFilesLiveUnderTheVersionRootAndItsFolderGetsTheDefaultSubfolders()
        {
            var installPath = Path.Combine(_settings.InstanceRoot, "My Pack");
            var instance = new MinecraftGameInstance("My Pack", installPath, "1.20.1", 0, null, null);

            // Version files live under Install/versions/<game version> in the root, not in the
            // instance folder.
            var versionFolder = Path.Combine(_root, "Install", "versions", "1.20.1");
            Assert.Equal("1.20.1", instance.ProfileVersion);
            Assert.Equal(Path.Combine(versionFolder, "1.20.1.json"), instance.MinecraftVersionJson);
            Assert.Equal(Path.Combine(versionFolder, "1.20.1.jar"), instance.MinecraftVersionJar);
            // The backup of the game jar is the jar path with ".orig" appended.
            Assert.Equal(instance.MinecraftVersionJar + ".orig", instance.MinecraftVersionJarOriginal);

            // Throws while the instance folder does not exist yet.
            Assert.ThrowsAny<Exception>(() => instance.CreateDefaultSubFolders());
            Directory.CreateDirectory(installPath);
            instance.CreateDefaultSubFolders();
            Assert.True(Directory.Exists(Path.Combine(installPath, "resourcepacks")));
            Assert.True(Directory.Exists(Path.Combine(installPath, "saves")));
            // No Forge or Fabric loader, so no mods folder.
            Assert.False(Directory.Exists(Path.Combine(installPath, "mods")));
        }

        [Fact]
        public void Instance_WithALoaderWithoutVersionJsonKeepsItsVersionFilesUnderTheLoadersName()
        {
            // Sets Name via reflection rather than an initializer; only VersionJson is set
            // directly.
            Dratavo.Domain.Minecraft.ModLoader.MinecraftModLoaderVersion Loader(string name, string versionJson)
            {
                var loader = new Dratavo.Domain.Minecraft.ModLoader.MinecraftModLoaderVersion { VersionJson = versionJson };
                loader.GetType().GetProperty("Name").SetValue(loader, name);
                return loader;
            }

            var instance = new MinecraftGameInstance("Old Pack", Path.Combine(_settings.InstanceRoot, "Old Pack"), "1.5.1", 0, null, null);
            // With a version json, the profile version is that json's id, not the loader name.
            instance.ChangeModLoader(Loader("fabric-1.5.1", "{\"id\":\"fabric-loader-1.5.1\"}"));
            Assert.Equal("fabric-loader-1.5.1", instance.ProfileVersion);

            // Neither the game version's folder nor the id of the loader set before.
            instance.ChangeModLoader(Loader("forge-1.5.1", null));
            // Without one, the jar sits at versions/forge-1.5.1/forge-1.5.1.jar, named after the
            // loader.
            Assert.Equal(Path.Combine(_root, "Install", "versions", "forge-1.5.1", "forge-1.5.1.jar"), instance.MinecraftVersionJar);
        }

        [Fact]
        public async System.Threading.Tasks.Task ModpackUpdateInPlaceReplacesTheFilesAtTheRootOfTheOverrides()
        {
            // As an update in place leaves it: the newer pack's archive extracted into the instance folder.
            var instance = new MinecraftGameInstance("My Pack", Path.Combine(_settings.InstanceRoot, "My Pack"), "1.20.1", 0, null, null);
            // Mimics an extracted update: "old" at the root, "new" in overrides, and a manifest
            // naming overrides as the overrides folder.
            Directory.CreateDirectory(Path.Combine(instance.InstallPath, "overrides"));
            File.WriteAllText(Path.Combine(instance.InstallPath, "options.txt"), "old");
            File.WriteAllText(Path.Combine(instance.InstallPath, "overrides", "options.txt"), "new");
            File.WriteAllText(Path.Combine(instance.InstallPath, "manifest.json"), @"{""manifestType"":""minecraftModpack"",""manifestVersion"":1,""name"":""My Pack"",
                ""version"":""2"",""overrides"":""overrides"",""minecraft"":{""version"":""1.20.1"",""modLoaders"":[]},""files"":[]}");
            var tasks = new Moq.Mock<Dratavo.Games.Minecraft.InstallTasks.IMinecraftInstallTaskFactory>();
            // Any install task the installer asks for is an inert mock.
            tasks.Setup(f => f.CreateMinecraftInstallTask(Moq.It.IsAny<IInstallTask>(), instance)).Returns(new Moq.Mock<IInstallTask>().Object);
            var previous = Dratavo.Games.Minecraft.ModLoader.ModLoaderRepository.Instance;
            // The static repository is replaced with one built from nulls and restored in finally,
            // so a failing test leaves no replacement behind.
            Dratavo.Games.Minecraft.ModLoader.ModLoaderRepository.SetInstance(new Dratavo.Games.Minecraft.ModLoader.ModLoaderRepository(null, null, null, null, null, null, null));
            try
            {
                // Runs the provider with ModpackInstallOptions.Update against the instance's own
                // folder.
                await new Dratavo.Games.Minecraft.Installers.MinecraftModpackInstallerProvider(null, null, tasks.Object, null, null, null,
                    instance.InstallDirectory, null, instance, null, Dratavo.Games.Minecraft.Installers.ModpackInstallOptions.Update, true).RunImmediatelyAsync();
            }
            finally
            {
                Dratavo.Games.Minecraft.ModLoader.ModLoaderRepository.SetInstance(previous);
            }

            // The overrides copy replaced the root file.
            Assert.Equal("new", File.ReadAllText(Path.Combine(instance.InstallPath, "options.txt")));
            // The overrides folder itself is removed once applied.
            Assert.False(Directory.Exists(Path.Combine(instance.InstallPath, "overrides")));
        }

        [Fact]
        public void FailedOperation_IntoAnInstanceIsRetryableForAModButNotForAModpackFileItDoesNotHold()
        {
            var instance = new MinecraftGameInstance("My Pack", Path.Combine(_settings.InstanceRoot, "My Pack"), "1.20.1", 0, null, null);
            Directory.CreateDirectory(instance.InstallPath);
            var games = new Moq.Mock<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            // Every id resolves to this instance.
            games.Setup(g => g.TryGet(Moq.It.IsAny<string>(), out instance)).Returns(true);
            var mapper = new Dratavo.AppService.Operation.ProjectOperationItemMapper(games.Object, null);
            // Builds a failed item that claims it can retry; only the project type varies.
            Dratavo.Domain.Projects.Operation.ProjectOperationItem Failed(Dratavo.Domain.Projects.ProjectType type) => new Dratavo.Domain.Projects.Operation.ProjectOperationItem(
                "op", 432, 10, 20, "Mod", Dratavo.Domain.Projects.Operation.ProjectOperationStatus.Failed, null, null, "id", type, canRetry: true);

            // For a mod the claimed retry survives mapping.
            Assert.True(mapper.Map(Failed(Dratavo.Domain.Projects.ProjectType.Mod)).CanRetry);
            // For a modpack the same item maps to not retryable.
            Assert.False(mapper.Map(Failed(Dratavo.Domain.Projects.ProjectType.Modpack)).CanRetry);
        }

        /// <summary>
        /// 720 appears as the resolution height and 12000 as the width, which format 1 writes
        /// capped at "9999". "-Xmx4G" becomes the profile's javaArgs.
        /// </summary>
        private LauncherProfilesHelper Helper(MinecraftLauncherVisibilityOption visibility) =>
            new LauncherProfilesHelper(new FileSystemService(), null, _settings, visibility, true, 720, 12000, "-Xmx4G", null);

        /// <summary>
        /// The launcher's profile file in InstallRoot.
        /// </summary>
        private string ProfilesPath => Path.Combine(_settings.InstallRoot, "launcher_profiles.json");

        [Fact]
        public void VanillaLaunchProfile_ReplacesTheProfilesAndCarriesTheLaunchOptionsInTheFileFormat()
        {
            // Format 2: other profiles go, the new one is selected, options sit in "settings".
            File.WriteAllText(ProfilesPath, @"{""launcherVersion"":{""profilesFormat"":2},""profiles"":{""old"":{""name"":""old"",""gameDir"":""/x""}},""selectedProfile"":""old""}");
            // Keep visibility with a format 2 file.
            Helper(MinecraftLauncherVisibilityOption.Keep).SetVanillaLauncherProfile();
            var json = JObject.Parse(File.ReadAllText(ProfilesPath));
            var profile = (JObject)json["profiles"]["Minecraft"];
            // The old profile is dropped, leaving only "Minecraft".
            Assert.Single((JObject)json["profiles"]);
            Assert.Equal("Minecraft", (string)json["selectedProfile"]);
            Assert.Equal("-Xmx4G", (string)profile["javaArgs"]);
            Assert.Equal("latest-release", (string)profile["lastVersionId"]);
            Assert.Equal(720, (int)profile["resolution"]["height"]);
            // In format 2, launcher options go in the top-level "settings" object.
            Assert.True((bool)json["settings"]["keepLauncherOpen"]);
            // No javaDir is written into the profile here.
            Assert.Null(profile["javaDir"]);

            // Format 1: visibility is text on the profile and the resolution strings are capped.
            File.WriteAllText(ProfilesPath, @"{""launcherVersion"":{""profilesFormat"":1},""profiles"":{}}");
            // Close visibility with a format 1 file.
            Helper(MinecraftLauncherVisibilityOption.Close).SetVanillaLauncherProfile();
            profile = (JObject)JObject.Parse(File.ReadAllText(ProfilesPath))["profiles"]["Minecraft"];
            // Format 1 stores visibility as text on the profile itself.
            Assert.Equal("close launcher when game starts", (string)profile["launcherVisibilityOnGameClose"]);
            Assert.Equal("9999", (string)profile["resolution"]["width"]);

            // An unreadable file is replaced by a new one in format 3.
            File.WriteAllText(ProfilesPath, "not json");
            // Unparseable content is overwritten rather than causing a failure.
            Helper(MinecraftLauncherVisibilityOption.Hide).SetVanillaLauncherProfile();
            json = JObject.Parse(File.ReadAllText(ProfilesPath));
            Assert.Equal("latest-release", (string)json["profiles"]["Minecraft"]["type"]);
            // The fresh file selects no profile.
            Assert.Null(json["selectedProfile"]);
        }

        /// <summary>
        /// Network fake: IsOnline is derived from IsOffline, which tests toggle.
        /// </summary>
        private class Network : Dratavo.Server.Communication.Networking.INetworkManager
        {
            public bool IsOffline { get; set; }
            public bool IsOnline => !IsOffline;
            public void Initialize(System.Collections.Generic.IEnumerable<string> hosts) { }
        }

        [Fact]
        public async System.Threading.Tasks.Task LauncherInstallation_FromAZipPutsTheLauncherBinaryInTheRootsInstallFolder()
        {
            // The instance is discarded; only the constructor's effect is needed before
            // extraction.
            new Dratavo.Compression.Zip.ZipUtils(new Dratavo.Tests.Services.RecordingSentry());
            var launcher = new Moq.Mock<IMinecraftLauncherService>();
            // Any folder passes validation.
            launcher.Setup(l => l.IsValidLauncherFolder(Moq.It.IsAny<string>())).Returns(new MinecraftLauncherFolderValidityResult(MinecraftLauncherFolderValidityCode.Valid));
            var urls = new Moq.Mock<IMinecraftLauncherDownloadUrlResolver>();
            // One download URL, a zip.
            urls.Setup(u => u.ResolveFromLauncherOverride(Moq.It.IsAny<Dratavo.Domain.Settings.Minecraft.MinecraftLauncherOverride>())).Returns(new[] { "http://127.0.0.1/launcher.zip" });
            var downloads = new Moq.Mock<Dratavo.Domain.IO.IFileDownloadService>();
            downloads.Setup(d => d.DownloadAsync(Moq.It.IsAny<Uri>(), Moq.It.IsAny<string>(), Moq.It.IsAny<Dratavo.Domain.Operation.IOperationContext>(), Moq.It.IsAny<System.Net.WebHeaderCollection>(), Moq.It.IsAny<int>(), Moq.It.IsAny<int>(), Moq.It.IsAny<TimeSpan?>()))
                .Callback<Uri, string, Dratavo.Domain.Operation.IOperationContext, System.Net.WebHeaderCollection, int, int, TimeSpan?>((url, path, c, h, p, r, b) =>
                {
                    // The downloaded zip holds a single "minecraft-launcher" entry.
                    using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(path)))
                    {
                        zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("minecraft-launcher"));
                        zip.WriteByte(1);
                    }
                })
                .Returns(System.Threading.Tasks.Task.CompletedTask);

            await new Dratavo.Games.Minecraft.InstallTasks.MinecraftLauncherInstallTask(launcher.Object, urls.Object, downloads.Object,
                new Moq.Mock<Dratavo.Domain.Settings.ISettingsRepository>().Object, null, null, null).RunImmediatelyAsync();

            // The entry is extracted directly into InstallRoot.
            Assert.True(File.Exists(Path.Combine(_settings.InstallRoot, "minecraft-launcher")));
        }

        [Fact]
        public void LauncherInstallation_OfflineIsValidOnlyWithTheLauncherBinaryInTheRootsInstallFolder()
        {
            var network = new Network { IsOffline = true };
            var service = new MinecraftLauncherService(null, null, null, null, network,
                new Dratavo.Games.Minecraft.Launcher.MCLauncherInstallationValidator(), null, null);

            // Offline with no launcher binary: invalid.
            Assert.False(service.IsLauncherInstallationValid());
            network.IsOffline = false;
            // Online the installation counts as valid even without the binary.
            Assert.True(service.IsLauncherInstallationValid());

            network.IsOffline = true;
            File.WriteAllText(Path.Combine(_settings.InstallRoot, "minecraft-launcher"), "");
            // Offline, an empty file with the binary's name is enough to be valid.
            Assert.True(service.IsLauncherInstallationValid());
        }
    }
}
