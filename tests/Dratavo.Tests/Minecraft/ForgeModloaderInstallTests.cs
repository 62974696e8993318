/*
 * Tests the Forge v2, NeoForge and jar-injection installers that ModLoaderRepository hands out,
 * built from the real installer and modloader modules. Only downloads, Luxor, logging and the
 * addon client are replaced. The mocked download service records each URL path in order and writes
 * a placeholder file, so tests can assert exactly what was fetched and where it landed. The
 * constructor swaps the static ElectronSettingsManager and BadServiceLocator for instances
 * pointing at a temporary Minecraft root, and Dispose restores both and deletes the root.
 * _failingDownloads makes the next downloads throw, to show that a failed run is completed on the
 * next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Games.Minecraft.Installers;
using Dratavo.Games.Minecraft.ModLoader;
using Dratavo.Logging;
using Dratavo.Radium.Core;
using Dratavo.Radium.InstallManagement;
using Dratavo.Server.Communication;
using ICSharpCode.SharpZipLib.Zip;
using ZipEntry = ICSharpCode.SharpZipLib.Zip.ZipEntry;
using Moq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.Tests.Minecraft
{
    /// <summary>
    /// The Forge and NeoForge modloader installs, through the providers ModLoaderRepository gets from
    /// the container, with downloads written into a Minecraft root in the test folder.
    /// </summary>
    [Collection(nameof(MinecraftRulesTests))]
    public class ForgeModloaderInstallTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own fresh root.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mc-forge-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor replaces the static instances, so Dispose can put them
        /// back.
        /// </summary>
        private readonly ElectronSettingsManager _previous = ElectronSettingsManager.Instance;
        private readonly BadServiceLocator _previousLocator = BadServiceLocator.Instance;
        /// <summary>
        /// URL paths in call order; tests compare the exact sequence and clear it between runs.
        /// </summary>
        private readonly List<string> _downloaded = new List<string>();
        /// <summary>
        /// Verified for how many times Luxor is credited across several installs.
        /// </summary>
        private readonly Mock<IFakeLuxorProjectDownloadService> _luxor = new Mock<IFakeLuxorProjectDownloadService>();
        private readonly ModLoaderRepository _repository;
        private readonly MinecraftSettings _settings;
        /// <summary>
        /// Number of upcoming downloads that throw; each failure decrements it, and at 0 every
        /// download succeeds.
        /// </summary>
        private int _failingDownloads;

        public ForgeModloaderInstallTests()
        {
            _settings = new MinecraftSettings { MinecraftRoot = _root };
            var manager = new ElectronSettingsManager();
            manager.UpdateSettings(new ElectronSettings { MinecraftSettings = _settings });
            ElectronSettingsManager.SetInstance(manager);
            var taskManagers = new Mock<IInstallTaskManagerProvider>();
            // Only the install task manager provider is supplied; every other dependency of the
            // locator is null.
            BadServiceLocator.SetInstance(new BadServiceLocator(null, null, null, null, null, null, taskManagers.Object, null, null, null, null));
            // The instance is discarded; only the constructor's effect is needed before archives
            // are handled.
            new Dratavo.Compression.Zip.ZipUtils(new Services.RecordingSentry());

            // Each download writes its URL's path into the file, or a zip with one class for a .zip.
            var downloads = new Mock<IFileDownloadService>();
            downloads.Setup(d => d.DownloadAsync(It.IsAny<Uri>(), It.IsAny<string>(), It.IsAny<IOperationContext>(), It.IsAny<WebHeaderCollection>(), It.IsAny<int>(), It.IsAny<int>(), It.IsAny<TimeSpan?>()))
                .Callback<Uri, string, IOperationContext, WebHeaderCollection, int, int, TimeSpan?>((url, path, c, h, p, r, b) =>
                {
                    // A failing download throws before recording or writing anything, so it leaves
                    // no file behind.
                    if (_failingDownloads > 0)
                    {
                        _failingDownloads--;
                        throw new WebException("offline");
                    }
                    _downloaded.Add(url.AbsolutePath);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // A non-zip file's content is its own URL path, e.g. "/dep-1.0.jar", which a
                    // test reads back.
                    if (!url.AbsolutePath.EndsWith(".zip"))
                    {
                        File.WriteAllText(path, url.AbsolutePath);
                        return;
                    }
                    // Every zip holds one Forge class entry, which the jar-injection test looks
                    // for in the backup jar.
                    Zip(path, "net/minecraftforge/Forge.class");
                })
                .Returns(Task.CompletedTask);
            var builder = new ContainerBuilder();
            builder.RegisterModule<InstallerModule>();
            builder.RegisterModule<ModLoaderModule>();
            builder.RegisterType<MinecraftJavaRuntimeInstallTask>();
            builder.RegisterType<ModLoaderRepository>();
            builder.RegisterInstance(downloads.Object).As<IFileDownloadService>();
            builder.RegisterInstance(_luxor.Object).As<IFakeLuxorProjectDownloadService>();
            builder.RegisterInstance(new LogCategory("test")).As<ILogger>();
            builder.RegisterInstance(new Mock<IAddonServiceClient>().Object).As<IAddonServiceClient>();
            // Resolved from the container so the repository gets its installer providers the same
            // way the application wires them.
            _repository = builder.Build().Resolve<ModLoaderRepository>();
        }

        public void Dispose()
        {
            ElectronSettingsManager.SetInstance(_previous);
            BadServiceLocator.SetInstance(_previousLocator);
            // Recursive, removing everything the installers wrote under the root.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes a zip with a single entry holding one byte.
        /// </summary>
        private static void Zip(string path, string entry)
        {
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                zip.PutNextEntry(new ZipEntry(entry));
                zip.WriteByte(1);
            }
        }

        /// <summary>
        /// Copies each property of an anonymous object onto a new loader by name via reflection. A
        /// name with no matching property makes GetProperty return null and the call throw.
        /// </summary>
        private static MinecraftModLoaderVersion Loader(object values)
        {
            var loader = new MinecraftModLoaderVersion();
            foreach (var value in values.GetType().GetProperties())
            {
                typeof(MinecraftModLoaderVersion).GetProperty(value.Name).SetValue(loader, value.GetValue(values));
            }
            return loader;
        }

        /// <summary>A v2 loader: its own library (no URL) and one dependency in the version json, one library in the install profile.</summary>
        private static MinecraftModLoaderVersion V2Loader(string name, ModLoaderInstallMethod method) => Loader(new
        {
            Name = name, InstallMethod = method, ForgeVersion = "47.2.0", Filename = name + ".jar",
            DownloadUrl = "http://127.0.0.1/" + name + ".jar", LibrariesInstallLocation = "{0}/libraries/" + name,
            VersionJson = "{\"id\":\"" + name + "\",\"libraries\":[{\"name\":\"net.minecraftforge:" + name + ":1\",\"downloads\":{\"artifact\":{\"path\":\"x.jar\",\"url\":\"\"}}},"
                + "{\"name\":\"org.example:dep:1.0\",\"downloads\":{\"artifact\":{\"path\":\"org/example/dep/1.0/dep-1.0.jar\",\"url\":\"http://127.0.0.1/dep-1.0.jar\"}}}]}",
            InstallProfileJson = "{\"path\":\"net.minecraftforge:" + name + ":1\",\"minecraft\":\"1.20.1\",\"data\":{},\"processors\":[],"
                + "\"libraries\":[{\"name\":\"org.example:tools:1.0\",\"downloads\":{\"artifact\":{\"path\":\"org/example/tools/1.0/tools-1.0.jar\",\"url\":\"http://127.0.0.1/tools-1.0.jar\"}}}]}"
        });

        /// <summary>
        /// Places the instance under InstanceRoot and creates the folder of its version json, which
        /// sits under the versions root, not the instance folder.
        /// </summary>
        private MinecraftGameInstance Instance(string name, string gameVersion)
        {
            var instance = new MinecraftGameInstance(name, Path.Combine(_settings.InstanceRoot, name), gameVersion, 0, null, null);
            Directory.CreateDirectory(Path.GetDirectoryName(instance.MinecraftVersionJson));
            return instance;
        }

        [Fact]
        public async Task ForgeV2FetchesTheLoaderAndBothLibraryListsAndCreditsLuxorOnlyWhenItDownloadedNeoForgeNever()
        {
            var forge = V2Loader("forge-47.2.0", ModLoaderInstallMethod.ForgeInstaller_v2);
            var instance = Instance("Forge Pack", "1.20.1");
            await _repository.GetInstaller(null, forge, instance).RunImmediatelyAsync();

            // Loader jar first, then the version json's dependency, then the install profile's
            // library. The loader's own library has an empty URL and is not fetched.
            Assert.Equal(new[] { "/forge-47.2.0.jar", "/dep-1.0.jar", "/tools-1.0.jar" }, _downloaded);
            // "{0}" in LibrariesInstallLocation resolves to InstallRoot, giving
            // InstallRoot/libraries/forge-47.2.0/forge-47.2.0.jar.
            Assert.True(File.Exists(Path.Combine(_settings.InstallRoot, "libraries", "forge-47.2.0", "forge-47.2.0.jar")));
            // Libraries go under LibraryRoot at their artifact path; the content is what the mock
            // wrote for that URL.
            Assert.Equal("/dep-1.0.jar", File.ReadAllText(Path.Combine(_settings.LibraryRoot, "org", "example", "dep", "1.0", "dep-1.0.jar")));
            Assert.True(File.Exists(Path.Combine(_settings.LibraryRoot, "org", "example", "tools", "1.0", "tools-1.0.jar")));
            // The instance's version json is written from the loader's VersionJson, so its id is
            // the loader name.
            Assert.Equal("forge-47.2.0", (string)JObject.Parse(File.ReadAllText(instance.MinecraftVersionJson))["id"]);
            _luxor.Verify(l => l.FakeDownloadForgeLuxorProject(instance), Times.Once());

            // Everything is in place: nothing is fetched and Luxor is not credited again.
            _downloaded.Clear();
            // A second instance with the same loader finds the jar and both libraries present and
            // downloads nothing.
            await _repository.GetInstaller(null, forge, Instance("Forge Pack 2", "1.20.1")).RunImmediatelyAsync();
            Assert.Empty(_downloaded);

            // NeoForge shares the dependency and tool library already on disk, so only its own jar
            // is fetched.
            await _repository.GetInstaller(null, V2Loader("neoforge-20.2.88", ModLoaderInstallMethod.NeoForgeInstaller), Instance("Neo Pack", "1.20.1")).RunImmediatelyAsync();
            Assert.Equal(new[] { "/neoforge-20.2.88.jar" }, _downloaded);
            // Still one call in total, so the NeoForge install did not credit Luxor.
            _luxor.Verify(l => l.FakeDownloadForgeLuxorProject(It.IsAny<MinecraftGameInstance>()), Times.Once());
        }

        [Fact]
        public async Task ForgeV2FailsWhenAnInstallProcessorFailsAndPassesItATokenTheProfileLacksAsWritten()
        {
            // A java that prints its version banner, and as a processor records its arguments and fails.
            var java = Path.Combine(_root, "jre", "java");
            Directory.CreateDirectory(Path.GetDirectoryName(java));
            File.WriteAllText(java, "#!/bin/sh\nif [ \"$1\" = -version ]; then echo 'openjdk version \"17.0.2\"' >&2; exit 0; fi\necho \"$@\" > \"$0.args\"\nexit 1\n");
            // The script must be executable to run as the configured Forge java.
            System.Diagnostics.Process.Start("chmod", "+x " + java).WaitForExit();
            _settings.ForgeJavaExecutable = java;
            var tools = Path.Combine(_settings.LibraryRoot, "org", "example", "tools", "1.0", "tools-1.0.jar");
            Directory.CreateDirectory(Path.GetDirectoryName(tools));
            // Gives the processor's jar a manifest with a Main-Class entry.
            using (var zip = new ZipOutputStream(File.Create(tools)))
            {
                zip.PutNextEntry(new ZipEntry("META-INF/MANIFEST.MF"));
                var manifest = System.Text.Encoding.ASCII.GetBytes("Main-Class: org.example.Tool\n");
                zip.Write(manifest, 0, manifest.Length);
            }
            var forge = V2Loader("forge-47.2.0", ModLoaderInstallMethod.ForgeInstaller_v2);
            // Adds one processor that runs the tools jar with "--side {SIDE}"; the profile's data
            // is empty, so nothing defines SIDE.
            typeof(MinecraftModLoaderVersion).GetProperty(nameof(MinecraftModLoaderVersion.InstallProfileJson)).SetValue(forge,
                forge.InstallProfileJson.Replace("\"processors\":[]", "\"processors\":[{\"jar\":\"org.example:tools:1.0\",\"classpath\":[],\"args\":[\"--side\",\"{SIDE}\"]}]"));

            // The script exits 1, and that processor failure must surface as
            // InstallTaskFailedException.
            await Assert.ThrowsAnyAsync<InstallTaskFailedException>(() => _repository.GetInstaller(null, forge, Instance("Forge Pack", "1.20.1")).RunImmediatelyAsync());
            // The token reached the processor unreplaced, exactly as written in the profile.
            Assert.Contains("--side {SIDE}", File.ReadAllText(java + ".args"));
        }

        /// <summary>
        /// A 1.5.2 instance with a version json and a game jar holding one Minecraft class, plus a
        /// loader whose download is a zip.
        /// </summary>
        private MinecraftGameInstance ForgeJarInstance(out MinecraftModLoaderVersion loader)
        {
            var instance = Instance("Old Pack", "1.5.2");
            File.WriteAllText(instance.MinecraftVersionJson, "{\"id\":\"1.5.2\"}");
            Zip(instance.MinecraftVersionJar, "net/minecraft/client/Minecraft.class");
            loader = Loader(new { Name = "forge-1.5.2", InstallMethod = ModLoaderInstallMethod.ForgeJarInstall, Filename = "forge-1.5.2.zip", DownloadUrl = "http://127.0.0.1/forge-1.5.2.zip" });
            return instance;
        }

        [Fact]
        public async Task ForgeJarInjectsTheArchiveIntoABackupOfTheGameJarAndKeepsItAsTheInstancesJarmod()
        {
            var instance = ForgeJarInstance(out var loader);

            await _repository.GetInstaller(null, loader, instance).RunImmediatelyAsync();

            // The Forge class from the downloaded zip is inside the .orig backup of the game jar.
            using (var backup = new ZipFile(instance.MinecraftVersionJarOriginal))
                Assert.NotNull(backup.GetEntry("net/minecraftforge/Forge.class"));
            Assert.Equal("forge-1.5.2", (string)JObject.Parse(File.ReadAllText(instance.MinecraftVersionJson))["id"]);
            // The downloaded archive is also kept in the instance's jarmods folder as forge.zip.
            Assert.True(File.Exists(Path.Combine(instance.InstallPath, "jarmods", "forge.zip")));

            // The backup marks Forge as injected, so a second run fetches nothing.
            _downloaded.Clear();
            // Same instance and loader again: the backup already holds Forge, so nothing is
            // downloaded.
            await _repository.GetInstaller(null, loader, instance).RunImmediatelyAsync();
            Assert.Empty(_downloaded);
        }

        [Fact]
        public async Task ForgeJarWhoseDownloadFailedIsInstalledOnTheNextRun()
        {
            var instance = ForgeJarInstance(out var loader);

            // Only the first download throws; the next succeeds.
            _failingDownloads = 1;
            // ThrowsAnyAsync also accepts exceptions derived from WebException.
            await Assert.ThrowsAnyAsync<WebException>(() => _repository.GetInstaller(null, loader, instance).RunImmediatelyAsync());

            // The rerun downloads and injects Forge despite the earlier aborted attempt.
            await _repository.GetInstaller(null, loader, instance).RunImmediatelyAsync();
            using (var backup = new ZipFile(instance.MinecraftVersionJarOriginal))
                Assert.NotNull(backup.GetEntry("net/minecraftforge/Forge.class"));
        }
    }
}
