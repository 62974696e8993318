/*
 * Runs Minecraft API requests end to end through ApiMediator against a real MinecraftAppService.
 * The service is built from an Autofac container that holds the program's Minecraft, modpack,
 * mapper and compression modules, with Moq mocks for the repositories, launcher, enabler and addon
 * client. The constructor points the global settings' Minecraft root at a fresh temp folder and
 * swaps the static ElectronSettingsManager and BadServiceLocator instances. Dispose must therefore
 * restore both, stop both install task managers and delete the folder. The class shares an xUnit
 * collection, so its tests do not run in parallel with the others in it, which these shared
 * statics need. Each test sends one request and then checks the disk or verifies mocks, waiting
 * for background work through events with a time limit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Minecraft.Launcher;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects.Enabler;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft;
using Dratavo.Games.Minecraft.DesktopService;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.API.Requests.Minecraft.Launch;
using Dratavo.Plugin.API.Requests.Settings;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Core;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Modpacks;
using Dratavo.Radium.Modpacks.Export;
using Dratavo.TechService.Operation;
using Dratavo.Tests.Services;
using FenlaLia.Contract;
using ICSharpCode.SharpZipLib.Zip;
using ZipEntry = ICSharpCode.SharpZipLib.Zip.ZipEntry;
using Moq;
using Xunit;

namespace Dratavo.Tests.Api
{
    /// <summary>
    /// Minecraft calls that run the game's install tasks: through the mediator to the Minecraft app
    /// service, whose task factory comes from the Minecraft modules as the program registers them,
    /// on a Minecraft root in the test folder.
    /// </summary>
    [Collection(nameof(Dratavo.Tests.Minecraft.MinecraftRulesTests))]
    public class MinecraftTasksTests : IDisposable
    {
        /// <summary>
        /// Id that Instance() makes the instance repository mock answer to; requests pass it as the
        /// modpack or instance id.
        /// </summary>
        private const string Guid1 = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own uniquely
        /// named folder, created here and used as the Minecraft root.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mctasks-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly Mock<IGameInstanceRepository> _instances = new Mock<IGameInstanceRepository>();
        private readonly Mock<IMinecraftLauncherService> _launcher = new Mock<IMinecraftLauncherService>();
        private readonly Mock<IProjectEnablerService> _enabler = new Mock<IProjectEnablerService>();
        private readonly Mock<Dratavo.Server.Communication.IAddonServiceClient> _addons = new Mock<Dratavo.Server.Communication.IAddonServiceClient>();
        private readonly Mock<Dratavo.Domain.Projects.IProjectRepository> _projects = new Mock<Dratavo.Domain.Projects.IProjectRepository>();
        private readonly Mock<Dratavo.Domain.Events.IEventBusService> _events = new Mock<Dratavo.Domain.Events.IEventBusService>();
        /// <summary>
        /// One real provider is shared by the container and the static locator, so tests can
        /// subscribe to its managers' QueueItemFinished events and Dispose can shut them down.
        /// </summary>
        private readonly InstallTaskManagerProvider _managers = new InstallTaskManagerProvider(new OperationRepository(new RecordingLogger()));
        /// <summary>
        /// Field initializers run before the constructor body, so these two capture the instances
        /// that were in place before the constructor replaces them.
        /// </summary>
        private readonly ElectronSettingsManager _previousSettings = ElectronSettingsManager.Instance;
        private readonly BadServiceLocator _previousLocator = BadServiceLocator.Instance;
        private readonly IContainer _services;
        private readonly Dratavo.AppService.MinecraftAppService _minecraft;

        public MinecraftTasksTests()
        {
            var settings = new ElectronSettingsManager();
            // Points the Minecraft root at the per-test folder, so installs, instances, backups
            // and exports all land under _dir.
            settings.UpdateSettings(new ElectronSettings { MinecraftSettings = new MinecraftSettings { MinecraftRoot = _dir } });
            ElectronSettingsManager.SetInstance(settings);
            // The locator gets the same event bus mock, instance repository mock and task manager
            // provider as the container, so code that reaches them statically sees the objects the
            // tests verify.
            BadServiceLocator.SetInstance(new BadServiceLocator(null, _events.Object, null, _instances.Object, null, null, _managers, null, null, null, null));
            // Every test sees a launcher whose IsValid is true; its other members return Moq
            // defaults unless a test sets them up.
            _launcher.Setup(l => l.IsValid).Returns(true);

            var builder = new ContainerBuilder();
            builder.RegisterModule<MinecraftModule>();
            builder.RegisterModule<ModpacksModule>();
            builder.RegisterModule<Dratavo.Plugin.Mappers.MappersModule>();
            builder.RegisterModule<Dratavo.Compression.CompressionModule>();
            builder.RegisterInstance(new RecordingSentry()).As<Dratavo.Common.Sentry.ISentryService>();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().As<IFileSystemService>();
            builder.RegisterType<Dratavo.TechService.IO.PathExService>().As<IPathExService>();
            builder.RegisterType<ModpackNameSanitizer>().As<IModpackNameSanitizer>();
            // Autofac resolves a service to the last registration made for it, so these instances,
            // registered after the modules, take the place of any module registration of the same
            // service.
            builder.RegisterInstance(_instances.Object).As<IGameInstanceRepository>();
            builder.RegisterInstance(_launcher.Object).As<IMinecraftLauncherService>();
            builder.RegisterInstance(_enabler.Object).As<IProjectEnablerService>();
            builder.RegisterInstance(_managers).As<IInstallTaskManagerProvider>();
            builder.RegisterInstance(_addons.Object).As<Dratavo.Server.Communication.IAddonServiceClient>();
            builder.RegisterInstance(new Mock<IMinecraftInstanceService>().Object).As<IMinecraftInstanceService>();
            builder.RegisterInstance(new Mock<IModpackInstanceRepository>().Object).As<IModpackInstanceRepository>();
            builder.RegisterInstance(new Mock<IGameInstanceService>().Object).As<IGameInstanceService>();
            builder.RegisterInstance(_projects.Object).As<Dratavo.Domain.Projects.IProjectRepository>();
            builder.RegisterInstance(new Mock<Dratavo.Domain.Settings.ISettingsRepository>().Object).As<Dratavo.Domain.Settings.ISettingsRepository>();
            builder.RegisterInstance(new Mock<Dratavo.Domain.Games.Instance.IGameInstanceScanService>().Object).As<Dratavo.Domain.Games.Instance.IGameInstanceScanService>();
            builder.RegisterInstance(_events.Object).As<Dratavo.Domain.Events.IEventBusService>();
            builder.RegisterInstance(new Mock<Dratavo.Radium.Mods.IProfileImageService>().Object).As<Dratavo.Radium.Mods.IProfileImageService>();
            builder.RegisterInstance(new Mock<IProjectOperationTracker>().Object).As<IProjectOperationTracker>();
            builder.RegisterInstance(new Mock<Dratavo.Domain.Analytics.IAnalyticsService>().Object).As<Dratavo.Domain.Analytics.IAnalyticsService>();
            builder.RegisterInstance(new Mock<Dratavo.Domain.Projects.IInstalledProjectVerifier>().Object).As<Dratavo.Domain.Projects.IInstalledProjectVerifier>();
            builder.RegisterInstance(new Mock<Dratavo.Domain.Projects.Files.Integrity.IModFileVerificationService>().Object).As<Dratavo.Domain.Projects.Files.Integrity.IModFileVerificationService>();
            builder.RegisterInstance(new Mock<Dratavo.Domain.Modpacks.Journal.IInstallJournalService>().Object).As<Dratavo.Domain.Modpacks.Journal.IInstallJournalService>();
            _services = builder.Build();
            // What the app service takes and these calls do not reach is a mock (or null for a class).
            var ctor = typeof(Dratavo.AppService.MinecraftAppService).GetConstructors().Single();
            // Single() requires the app service to have exactly one public constructor; each
            // parameter is filled by Service in declared order.
            _minecraft = (Dratavo.AppService.MinecraftAppService)ctor.Invoke(ctor.GetParameters().Select(p => Service(p.ParameterType)).ToArray());
        }

        /// <summary>
        /// Resolve throws DependencyResolutionException for an unregistered type. An interface then
        /// gets a fresh loose Moq mock, for example an unregistered IFoo becomes new
        /// Mock&lt;IFoo&gt;().Object, and a class gets null.
        /// </summary>
        private object Service(Type type)
        {
            try
            {
                return _services.Resolve(type);
            }
            catch (Autofac.Core.DependencyResolutionException)
            {
                return type.IsInterface ? ((Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(type))).Object : null;
            }
        }

        /// <summary>
        /// The app service is disposed before the container that supplied its dependencies, and the
        /// statics are restored before the folder is deleted recursively.
        /// </summary>
        public void Dispose()
        {
            _minecraft.Dispose();
            _services.Dispose();
            _managers.MinecraftInstallTaskManager.Shutdown();
            _managers.AddonInstallTaskManager.Shutdown();
            ElectronSettingsManager.SetInstance(_previousSettings);
            BadServiceLocator.SetInstance(_previousLocator);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// ExternallyOwned keeps Autofac from disposing the shared app service along with the
        /// container it is registered in; Dispose disposes it once itself.
        /// </summary>
        private Task<CallbackResult> Send(Func<Action<object>, ApiRequestBase> request)
            => ApiMediator.Send(b => b.RegisterInstance(_minecraft).As<Dratavo.AppService.Minecraft.IMinecraftAppService>().ExternallyOwned(), request);

        /// <summary>
        /// The folder the launcher tests expect the Minecraft install to use.
        /// </summary>
        private string InstallRoot => Path.Combine(_dir, "Install");

        /// <summary>
        /// The instance's folder is not created here; tests that need files in it create the
        /// directories themselves.
        /// </summary>
        private MinecraftGameInstance Instance()
        {
            var instance = new MinecraftGameInstance("Pack", Path.Combine(_dir, "Instances", "Pack"), "1.20.1", 0, null, null);
            _instances.Setup(r => r.Get<MinecraftGameInstance>(Guid1)).Returns(instance);
            return instance;
        }

        /// <summary>
        /// The launcher is a shell script that writes its own arguments to a file named launched
        /// beside it, so the test needs a Unix shell and chmod.
        /// </summary>
        [Fact]
        public async Task LaunchVanillaWritesTheVanillaProfileAndStartsTheLauncher()
        {
            Directory.CreateDirectory(InstallRoot);
            var launcher = Path.Combine(InstallRoot, "minecraft-launcher");
            File.WriteAllText(launcher, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/launched\"\n");
            Process.Start("chmod", "+x " + launcher).WaitForExit();

            var result = await Send(cb => new MinecraftTaskLaunchVanillaRequest(false, cb));

            Assert.True(result.success, result.error);
            Assert.Contains("latest-release", File.ReadAllText(Path.Combine(InstallRoot, "launcher_profiles.json")));
            // The script runs as a separate process and may finish after the call returns, so the
            // test polls up to 50 × 100 ms = 5 s for its output file.
            for (var i = 0; i < 50 && !File.Exists(Path.Combine(InstallRoot, "launched")); i++)
                await Task.Delay(100);
            // The launcher must have received exactly "--workDir" followed by the install root.
            Assert.Equal("--workDir " + InstallRoot, File.ReadAllText(Path.Combine(InstallRoot, "launched")).Trim());
        }

        [Fact]
        public async Task RepairInstallationMovesTheInstallToTheBackupsReinstallsAndKeepsTheLogin()
        {
            // Two login files sit next to a stray jar; the repair must move the jar away and bring
            // the login back.
            Directory.CreateDirectory(InstallRoot);
            File.WriteAllText(Path.Combine(InstallRoot, "launcher_accounts.json"), "accounts");
            File.WriteAllText(Path.Combine(InstallRoot, "launcher_msa_credentials.bin"), "credentials");
            File.WriteAllText(Path.Combine(InstallRoot, "broken.jar"), "x");
            // The mock only recreates the install folder, and only for a call whose first argument
            // is true and second is null; no real launcher is downloaded.
            _launcher.Setup(l => l.InstallLauncherAsync(true, null, It.IsAny<string>()))
                .Callback(() => Directory.CreateDirectory(InstallRoot)).Returns(Task.CompletedTask);

            var result = await Send(cb => new MinecraftTaskRepairInstallationRequest(false, cb));

            Assert.True(result.success, result.error);
            // Exactly one backup folder must exist under Backups/Installs, and it holds the old
            // install's files.
            var backup = Assert.Single(Directory.GetDirectories(Path.Combine(_dir, "Backups", "Installs")));
            Assert.True(File.Exists(Path.Combine(backup, "broken.jar")));
            Assert.False(File.Exists(Path.Combine(InstallRoot, "broken.jar")));
            Assert.Equal("accounts", File.ReadAllText(Path.Combine(InstallRoot, "launcher_accounts.json")));
        }

        [Fact]
        public async Task DuplicateModpackCopiesTheInstanceIntoASiblingFolderWithItsSettings()
        {
            var instance = Instance();
            Directory.CreateDirectory(Path.Combine(instance.InstallPath, "config"));
            File.WriteAllText(Path.Combine(instance.InstallPath, "config", "a.cfg"), "a=1");
            // The instance file is produced by the container's IModelMapper so the duplicate
            // starts from a real minecraftinstance.json.
            File.WriteAllText(Path.Combine(instance.InstallPath, "minecraftinstance.json"), Newtonsoft.Json.JsonConvert.SerializeObject(
                _services.Resolve<Dratavo.Model.Mapping.IModelMapper>().Map<MinecraftGameInstanceLocalDatabaseModel>(instance)));
            var done = new TaskCompletionSource<string>();
            // TrySetResult ignores every call after the first, so later completions raised on this
            // static event leave the result unchanged.
            MinecraftPubSub.MinecraftInstanceTaskCompleted += (s, e) => done.TrySetResult(e.Message);

            var result = await Send(cb => new MinecraftTaskDuplicateModpackRequest(Guid1, cb));

            Assert.True(result.success, result.error);
            // Assert.Same fails if the 20-second delay finishes first, so a duplicate that never
            // completes fails the test instead of hanging it.
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Equal("", await done.Task);
            // The copy is the one folder under Instances other than the original.
            var copy = Directory.GetDirectories(Path.Combine(_dir, "Instances")).Single(d => d != instance.InstallPath);
            Assert.Equal("a=1", File.ReadAllText(Path.Combine(copy, "config", "a.cfg")));
            Assert.Contains("\"name\":\"Pack\"", File.ReadAllText(Path.Combine(copy, "minecraftinstance.json")));
        }

        [Fact]
        public async Task CreateModpackNamesTheNewInstanceAfterTheNameOfTheCall()
        {
            // The fixture file 70 gets game version 1.20.1 and belongs to project 7, which the
            // mock reports as a Minecraft project.
            var file = Dratavo.Tests.Domain.DomainFixtures.File(70, DateTime.UtcNow);
            file.GameVersion.Add("1.20.1");
            _projects.Setup(r => r.GetProjectByIdAsync(7, It.IsAny<bool>(), It.IsAny<bool>())).ReturnsAsync(Dratavo.Tests.Domain.DomainFixtures.Project(7, (int)GameId.Minecraft, file));
            _projects.Setup(r => r.GetAddonFileById(7, 70, false)).Returns(file);
            var done = new TaskCompletionSource<bool>();
            MinecraftPubSub.MinecraftInstanceTaskCompleted += (s, e) => done.TrySetResult(true);

            var result = await Send(cb => new MinecraftTaskCreateModpackRequest(7, 70, "Pack One", InstallSource.Default, cb));

            Assert.True(result.success, result.error);
            // The pack's file is not served here: the install runs on and ends in an error.
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            // The instance added to the repository must carry the name given in the request, with
            // both flags true.
            _instances.Verify(r => r.AddGameInstance(It.Is<IGameInstance>(i => i.Name == "Pack One"), true, true));
        }

        [Fact]
        public async Task ACustomInstanceWhoseInstallFailsIsRemovedAndNotAnnouncedAsInstalled()
        {
            var done = new TaskCompletionSource<bool>();
            // Completion is taken from the install manager's queue, which reports the item as
            // finished even when the install fails.
            _managers.MinecraftInstallTaskManager.QueueItemFinished += (s, e) => done.TrySetResult(true);

            // The version is not served here: the install fails.
            var result = await Send(cb => new MinecraftTaskCreateCustomInstanceRequest("{\"name\":\"Pack\",\"gameVersion\":\"1.20.1\"}", cb));

            Assert.True(result.success, result.error);
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(20))));
            // Some instance must have been removed, and no ModpackInstalledEvent may have been
            // published.
            _instances.Verify(r => r.Remove(It.IsAny<Guid>()));
            _events.Verify(e => e.Publish(It.IsAny<Dratavo.Domain.Events.Modpacks.ModpackInstalledEvent>(), default), Times.Never);
        }

        [Fact]
        public void BothMinecraftModpackManifestVariantsGetTheModpackInstaller()
        {
            var instance = Instance();
            Directory.CreateDirectory(instance.InstallPath);
            // The same manifest.json is overwritten on each pass, so each manifest type is checked
            // on its own.
            foreach (var type in new[] { "minecraftModpack", "minecraftLegacyFTBModpack" })
            {
                File.WriteAllText(Path.Combine(instance.InstallPath, "manifest.json"), "{\"manifestType\":\"" + type + "\"}");
                Assert.IsType<Dratavo.Games.Minecraft.Installers.MinecraftModpackInstallerProvider>(
                    Dratavo.Games.Minecraft.Installers.ModpackInstallerProvider.GetProvider(null, instance, instance.InstallDirectory, null, null));
            }
        }

        [Fact]
        public async Task EnablingAnInstalledAddonChangesTheStateOfThatAddon()
        {
            var instance = Instance();
            // A mod added from a local file (its project id is -1), in the instance's mods folder.
            var addon = new AddonInstance(Dratavo.Tests.Domain.DomainFixtures.File(70, DateTime.UtcNow), instance, null, null, Guid.Empty,
                Path.Combine(instance.InstallPath, "mods"), "Mod", null, true);
            instance.AddModInstance(addon);
            IGameInstance found = instance;
            // Moq matches the out argument and hands back found, so TryGet reports the instance
            // for this id.
            _instances.Setup(r => r.TryGet(Guid.Parse(Guid1), out found)).Returns(true);

            var result = await Send(cb => new MinecraftUpdateInstalledAddonEnabledRequest(Guid1, -1, false, cb));

            Assert.True(result.success, result.error);
            // The enabler must be asked to change the state of that exact addon instance to false.
            _enabler.Verify(e => e.ChangeProjectActiveState(GameId.Minecraft, Guid1, addon, It.IsAny<Dratavo.Domain.Projects.IProjectInstance[]>(), false, It.IsAny<string>()));
        }

        [Fact]
        public async Task ExportOfAMinecraftInstanceZipsItsManifestAndTheSelectedFilesAsOverrides()
        {
            var instance = Instance();
            var config = Directory.CreateDirectory(Path.Combine(instance.InstallPath, "config")).FullName;
            File.WriteAllText(Path.Combine(config, "a.cfg"), "a=1");
            File.WriteAllText(Path.Combine(config, "b.cfg"), "b=1");
            // Only a.cfg and the config folder carry true as their third argument; b.cfg carries
            // false and must stay out of the archive.
            var root = new ExportModpackItem("Pack", instance.InstallPath, null, false, null, true, null, null, null, new[]
            {
                new ExportModpackItem("config", config, true, false, null, true, null, null, null, new[]
                {
                    new ExportModpackItem("a.cfg", Path.Combine(config, "a.cfg"), true, false, null, true, null, null, null, new ExportModpackItem[0]),
                    new ExportModpackItem("b.cfg", Path.Combine(config, "b.cfg"), false, false, null, true, null, null, null, new ExportModpackItem[0]),
                }),
            });
            var zipPath = Path.Combine(_dir, "Pack.zip");

            await _services.Resolve<Dratavo.Domain.Modpacks.Export.IModpacksExportService>().ExportModpack((int)GameId.Minecraft,
                new ExportModpackCommand { ModpackId = Guid1, RootNode = root, TargetPath = zipPath, PackageName = "Pack", PackageVersion = "1.0" });

            using (var zip = new ZipFile(zipPath))
            {
                // Entry names are sorted and backslashes turned into slashes, so the comparison
                // does not depend on the separator used when zipping.
                var names = zip.Cast<ZipEntry>().Where(e => e.IsFile).Select(e => e.Name.Replace('\\', '/')).OrderBy(n => n).ToArray();
                // Exactly three files: the manifest, the mod list and the one selected file under
                // overrides.
                Assert.Equal(new[] { "manifest.json", "modlist.html", "overrides/config/a.cfg" }, names);
                using var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("manifest.json")));
                // The manifest carries the instance's game version 1.20.1.
                Assert.Contains("\"version\": \"1.20.1\"", reader.ReadToEnd());
            }
        }

        [Fact]
        public async Task ForgeHotfixOfABuildWithAPatchClearsTheSignaturesOfItsJar()
        {
            var jar = Path.Combine(InstallRoot, "libraries", "net\\minecraftforge\\forge\\1.7.2-10.12.2.1147\\forge-1.7.2-10.12.2.1147.jar");
            Directory.CreateDirectory(Path.GetDirectoryName(jar));
            // The jar holds one signature file under META-INF and one class.
            using (var zip = new ZipOutputStream(File.Create(jar)))
            {
                foreach (var name in new[] { "META-INF/FORGE.SF", "net/Forge.class" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.CloseEntry();
                }
            }

            var result = await Send(cb => new McApplyForgeHotfixRequest("{\"build\":\"1147\"}", cb));

            Assert.True(result.success, result.exception);
            using (var zip = new ZipFile(jar))
                Assert.Equal(new[] { "net/Forge.class" }, zip.Cast<ZipEntry>().Select(e => e.Name));
        }

        [Fact]
        public async Task SubmitCrashlogUploadsTheZippedLogToTheAddressTheServiceAnswersAndAnUnknownInstanceFails()
        {
            const string name = "crash-2026-12-13_10.00.00-client.txt";
            var instance = Instance();
            var log = Path.Combine(Directory.CreateDirectory(Path.Combine(instance.InstallPath, "crash-reports")).FullName, name);
            File.WriteAllText(log, "java.lang.NullPointerException");
            // The stub is given a catalogue file holding an empty JSON object and listens on a
            // free local port.
            File.WriteAllText(Path.Combine(_dir, "catalogue.json"), "{}");
            var port = Dratavo.Tests.Minecraft.ModLoaderResolutionTests.FreePort();
            var stub = new AddonService.AddonServiceStub(port, Path.Combine(_dir, "catalogue.json"));
            stub.Start();
            // The global authentication provider is swapped for the test's and restored in
            // finally, along with stopping the stub.
            var previousAuth = Dratavo.Server.Communication.ServicesConfiguration.AuthenticationDataProvider;
            Dratavo.Server.Communication.ServicesConfiguration.AuthenticationDataProvider = new Dratavo.Tests.Minecraft.ModLoaderResolutionTests.Auth();
            var uploaded = new TaskCompletionSource<bool>();
            _managers.MinecraftInstallTaskManager.QueueItemFinished += (s, e) => uploaded.TrySetResult(true);
            try
            {
                // The app service's client is the program's own, against the mods web service stand-in.
                var client = new Dratavo.TechService.AddonServiceClient(new RecordingLogger(), new Lazy<Dratavo.TechService.Mappers.IProjectMapper>(() => null),
                    new Lazy<Dratavo.TechService.Mappers.IFingerprintsMapper>(() => null), null, null, new Dratavo.Tests.Minecraft.ModLoaderResolutionTests.Online());
                client.Initialize("http://127.0.0.1:" + port, "key", "agent-test");
                // The mock forwards crash log creation to the real client, so the upload goes over
                // HTTP to the stub.
                _addons.Setup(a => a.CreateCrashlogAsync(It.IsAny<DateTime>(), It.IsAny<string>(), It.IsAny<int>(), It.IsAny<int>(), It.IsAny<string>(), It.IsAny<string>()))
                    .Returns((DateTime d, string r, int p, int f, string m, string n) => client.CreateCrashlogAsync(d, r, p, f, m, n));
                var data = "{\"reporter\":\"me\",\"message\":\"it crashed\",\"filename\":\"" + name + "\"}";

                var result = await Send(cb => new MinecraftTaskSubmitInstanceCrashlogRequest(Guid1, data, cb));
                // A fresh id is never set up on the repository mock, whose loose default for the
                // instance is null; this call must report failure.
                var unknown = await Send(cb => new MinecraftTaskSubmitInstanceCrashlogRequest(Guid.NewGuid().ToString(), data, cb));

                Assert.True(result.success, result.error);
                Assert.False(unknown.success);
                Assert.Same(uploaded.Task, await Task.WhenAny(uploaded.Task, Task.Delay(TimeSpan.FromSeconds(20))));
                // The stub stores the upload as 1.zip, which must contain the crash log under its
                // own name with its text unchanged.
                using (var zip = new ZipFile(Path.Combine(stub.CrashlogFolder, "1.zip")))
                using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry(name))))
                    Assert.Equal("java.lang.NullPointerException", reader.ReadToEnd());
            }
            finally
            {
                Dratavo.Server.Communication.ServicesConfiguration.AuthenticationDataProvider = previousAuth;
                stub.Stop();
            }
        }

        [Fact]
        public async Task MinecraftSettingsOfNullAnswerAFailure()
        {
            // This call uses its own mediator registration with only a settings service mock.
            var settings = new Mock<Dratavo.AppService.Minecraft.IMinecraftSettingsService>();
            var answer = ApiMediator.Send(b => b.RegisterInstance(settings.Object).As<Dratavo.AppService.Minecraft.IMinecraftSettingsService>(), cb => new UpdateMinecraftSettingsRequest("null", cb));

            // The 10-second guard makes a call that never answers fail instead of blocking the
            // test run.
            Assert.Same(answer, await Task.WhenAny(answer, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.False((await answer).success);
        }
    }
}
