/*
 * Checks the Minecraft server, custom skin, Java, crash log, properties and export tree calls
 * through ApiMediator.Send, with real services behind them where a test can build them. Server and
 * skin tests run on a real SQLite database migrated into a per-test temp folder. Crash log, addon
 * and Java tests use a real MinecraftAppService built by reflection with a mocked instance
 * repository, and the properties and export tree tests register mocks. The Database and Minecraft
 * helpers reuse one database or app service within a test, so data written by one call is read by
 * the next. Sharing an xUnit collection with MinecraftRulesTests keeps these tests from running in
 * parallel with that class's, since WithInstance swaps process-wide singletons.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.AppService.Minecraft;
using Dratavo.AppService.Mods;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Db;
using Dratavo.Db.Migrations;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Settings.Minecraft;
using Dratavo.Games.Minecraft;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.API.Requests.Minecraft.CustomSkin;
using Dratavo.Plugin.API.Requests.Minecraft.GameInstance;
using Dratavo.Plugin.API.Requests.Minecraft.General;
using Dratavo.Plugin.API.Requests.Minecraft.Server;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Core;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.TechService.IO;
using Dratavo.Tests.Services;
using FenlaLia.Contract;
using FenlaLia.Contract.Minecraft;
using FenlaLia.Contract.Modpack;
using Moq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratavo.Tests.Api
{
    /// <summary>
    /// The Minecraft server, custom skin, Java, crash log, properties and export tree calls as the
    /// API adapter sends them: through the mediator to their handler and on to the services.
    /// </summary>
    [Collection(nameof(Dratavo.Tests.Minecraft.MinecraftRulesTests))]
    public class MinecraftServerSkinJavaAndInstanceCallsTests : IDisposable
    {
        /// <summary>
        /// Install task manager provider that answers null for both managers; it goes to the app
        /// service's constructor and to the service locator.
        /// </summary>
        private class TaskManagers : IInstallTaskManagerProvider
        {
            public InstallTaskManager AddonInstallTaskManager => null;
            public InstallTaskManager MinecraftInstallTaskManager => null;
        }

        private const string Guid1 = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
        /// <summary>
        /// A fresh folder under the system temp path for each test instance, holding the database,
        /// the Java script and the Minecraft root; Dispose deletes it recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "apimc2-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only Get&lt;MinecraftGameInstance&gt; for Guid1 is set up, inside WithInstance; other
        /// calls get Moq's loose defaults.
        /// </summary>
        private readonly Mock<IGameInstanceRepository> _instances = new Mock<IGameInstanceRepository>();
        private Dratavo.AppService.MinecraftAppService _minecraft;

        public void Dispose()
        {
            _minecraft?.Dispose();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        private Task<CallbackResult> Send(Func<Action<object>, ApiRequestBase> request, Action<ContainerBuilder> services)
            => ApiMediator.Send(services, request);

        /// <summary>
        /// Created lazily by Database and shared by every Send within one test, so rows written by
        /// one call are there for the next.
        /// </summary>
        private SqliteService _db;

        /// <summary>The app's SQLite database, made once per test as the program makes it, with the Minecraft repositories on it.</summary>
        private void Database(ContainerBuilder builder)
        {
            if (_db == null)
            {
                var path = Path.Combine(_dir, "database", "app.db");
                // SQLitePCL's bundled provider has to be initialized before any SQLite connection
                // is opened, so this runs ahead of the migrations.
                SQLitePCL.Batteries_V2.Init();
                // Migrations create the schema in the file first, and the service then opens the
                // already migrated database.
                new MigrationService(new RecordingLogger(), new FileSystemService(), new RecordingSentry()).RunMigrations(path);
                _db = new SqliteService(new RecordingLogger());
                _db.InitializeAsync(path).GetAwaiter().GetResult();
            }
            // ExternallyOwned stops Autofac from disposing the shared database along with a
            // container, so it outlives each Send.
            builder.RegisterInstance(_db).As<ISqliteService>().ExternallyOwned();
            builder.RegisterType<MinecraftServerRepository>().As<IMinecraftServerRepository>();
            builder.RegisterType<MinecraftCustomSkinRepository>().As<IMinecraftCustomSkinRepository>();
        }

        /// <summary>The Minecraft app service, with the instance repository and task managers it reads here.</summary>
        private void Minecraft(ContainerBuilder builder)
        {
            if (_minecraft == null)
            {
                // Builds the service from its one public constructor without naming its
                // parameters: Single throws if there are more constructors, and any parameter
                // other than the task manager provider and the instance repository receives null.
                var ctor = typeof(Dratavo.AppService.MinecraftAppService).GetConstructors().Single();
                _minecraft = (Dratavo.AppService.MinecraftAppService)ctor.Invoke(ctor.GetParameters().Select(p =>
                    p.ParameterType == typeof(IInstallTaskManagerProvider) ? new TaskManagers() :
                    p.ParameterType == typeof(IGameInstanceRepository) ? _instances.Object : (object)null).ToArray());
            }
            builder.RegisterInstance(_minecraft).As<IMinecraftAppService>().ExternallyOwned();
        }

        [Fact]
        public async Task AddedServersComeBackWithTheirCategories()
        {
            // s1 fills every optional field while s2 has only id and name, so both the full round
            // trip and the defaults for missing fields are checked.
            var servers = JArray.Parse("[{\"id\":\"s1\",\"name\":\"Alpha\",\"address\":\"a:25565\",\"modpackProjectId\":12,\"owned\":true,\"categories\":[\"pvp\"]},{\"id\":\"s2\",\"name\":\"Beta\"}]");

            Assert.True((await Send(cb => new MinecraftAddServersRequest(servers.Cast<object>().ToArray(), cb), Database)).success);
            var result = (CallbackResult<MinecraftServerModel[]>)await Send(cb => new MinecraftGetServersRequest(cb), Database);

            var alpha = result.data.Single(s => s.id == "s1");
            Assert.Equal(new[] { "pvp" }, alpha.categories);
            Assert.Equal(12, alpha.modpackProjectId);
            Assert.True(alpha.owned);
            // A server sent without categories reads back with none.
            Assert.Empty(result.data.Single(s => s.id == "s2").categories);
        }

        [Fact]
        public async Task CustomSkinsComeBackForTheirOwnerOnlyWithTheImageInBase64()
        {
            // Skins are saved for two owners; the second has no image data and a lowercase
            // variant, and must not appear in the first owner's list.
            await Send(cb => new MinecraftSaveCustomSkinRequest("k1", "u1", "aGVsbG8=", "Mine", "http://skin", 123, "SLIM", cb), Database);
            await Send(cb => new MinecraftSaveCustomSkinRequest("k2", "u2", null, "Other", null, 5, "slim", cb), Database);

            var result = (CallbackResult<MinecraftCustomSkinModel[]>)await Send(cb => new MinecraftGetCustomSkinsRequest("u1", cb), Database);

            var skin = Assert.Single(result.data);
            // The image string comes back as stored, the time stays a plain number and the variant
            // keeps the case it was saved with.
            Assert.Equal("k1", skin.id);
            Assert.Equal("aGVsbG8=", skin.data);
            Assert.Equal(123, skin.addedAt);
            Assert.Equal("SLIM", skin.variant);
        }

        [Fact]
        public async Task JavaVersionInfoProbesTheGivenExecutableAndAnswersNullForAMissingOne()
        {
            var java = Path.Combine(_dir, "bin", "java");
            Directory.CreateDirectory(Path.GetDirectoryName(java));
            // The script prints a version banner and a VM line to standard error, as java -version
            // does, so the probe has output to parse.
            File.WriteAllText(java, "#!/bin/sh\necho 'openjdk version \"17.0.2\" 2022-01-18' >&2\necho 'OpenJDK 64-Bit Server VM' >&2\n");
            // File.WriteAllText leaves the script without execute permission, so chmod is run and
            // awaited before the probe starts it; this needs a Unix-like system.
            Process.Start("chmod", "+x " + java).WaitForExit();

            var found = (CallbackResult<MinecraftJavaInfoModel>)await Send(cb => new GetJavaVersionInfoRequest(java, cb), Minecraft);
            var missing = (CallbackResult<MinecraftJavaInfoModel>)await Send(cb => new GetJavaVersionInfoRequest(Path.Combine(_dir, "none", "java"), cb), Minecraft);

            Assert.Equal(java, found.data.Path);
            Assert.Equal("Java: 17.0.2.0 (64 Bit)", found.data.DisplayVersion);
            // A path that does not exist is not an error: the call succeeds and its data is null.
            Assert.True(missing.success);
            Assert.Null(missing.data);
        }

        [Fact]
        public void InstalledJavaVersionsRequestAndResponseKeepTheirValuesInTheDesktopServicesJson()
        {
            // The desktop service's serializer: Json.NET with camel-cased names.
            var camel = new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() };
            // Reading and then writing again with the same settings checks that the camel-cased
            // names map onto the request's and response's properties both ways; a lost nested
            // value would be missing from the output.
            var request = Newtonsoft.Json.JsonConvert.DeserializeObject<Dratavo.Radium.Minecraft.DesktopService.GetInstalledJavaVersionsRequest>("{\"forceRescan\":true}", camel);
            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<Dratavo.Radium.Minecraft.DesktopService.GetInstalledJavaVersionsResponse>(
                "{\"minecraftJavaVersions\":{\"javaInfo\":{\"path\":\"/opt/java\"},\"sortIndex\":1}}", camel);

            Assert.Contains("\"forceRescan\":true", Newtonsoft.Json.JsonConvert.SerializeObject(request, camel));
            Assert.Contains("\"path\":\"/opt/java\"", Newtonsoft.Json.JsonConvert.SerializeObject(response, camel));
        }

        /// <summary>Runs the body with a Minecraft instance (no mods) under a Minecraft root in the test folder.</summary>
        private async Task WithInstance(Func<MinecraftGameInstance, string, Task> body)
        {
            // Both singletons are process-wide, so the previous ones are saved here and put back
            // in finally, even when the body fails.
            var previousSettings = ElectronSettingsManager.Instance;
            var previousLocator = BadServiceLocator.Instance;
            try
            {
                var settings = new ElectronSettingsManager();
                // Sets the Minecraft root to the test folder, which the install path below also
                // sits under.
                settings.UpdateSettings(new ElectronSettings { MinecraftSettings = new MinecraftSettings { MinecraftRoot = _dir } });
                ElectronSettingsManager.SetInstance(settings);
                // The locator gets the stub task manager provider and null for everything else.
                BadServiceLocator.SetInstance(new BadServiceLocator(null, null, null, null, null, null, new TaskManagers(), null, null, null, null));
                var installPath = Path.Combine(_dir, "Instances", "Pack");
                var instance = new MinecraftGameInstance("Pack", installPath, "1.20.1", 0, null, null);
                _instances.Setup(r => r.Get<MinecraftGameInstance>(Guid1)).Returns(instance);
                await body(instance, installPath);
            }
            finally
            {
                ElectronSettingsManager.SetInstance(previousSettings);
                BadServiceLocator.SetInstance(previousLocator);
            }
        }

        [Fact]
        public Task InstanceCrashlogIsTheNewestClientCrashReportOfTheInstance() => WithInstance(async (instance, installPath) =>
        {
            // Before any crash-reports folder exists, the call answers null data.
            Assert.Null(((CallbackResult<string>)await Send(cb => new MinecraftGetInstanceCrashlogRequest(Guid1, cb), Minecraft)).data);

            var reports = Directory.CreateDirectory(Path.Combine(installPath, "crash-reports")).FullName;
            File.WriteAllText(Path.Combine(reports, "crash-2024-01-01_10.00.00-client.txt"), "old");
            // Moving the older report's creation time back two days makes the two client reports
            // differ in time as well as in name.
            File.SetCreationTime(Path.Combine(reports, "crash-2024-01-01_10.00.00-client.txt"), DateTime.Now.AddDays(-2));
            File.WriteAllText(Path.Combine(reports, "crash-2024-01-03_10.00.00-client.txt"), "new");
            // This server report has the latest name but must be passed over, because only client
            // reports count.
            File.WriteAllText(Path.Combine(reports, "crash-2024-01-04_10.00.00-server.txt"), "not a client report");

            var result = (CallbackResult<string>)await Send(cb => new MinecraftGetInstanceCrashlogRequest(Guid1, cb), Minecraft);
            Assert.Equal("crash-2024-01-03_10.00.00-client.txt", result.data);
        });

        [Fact]
        public Task EnablingAnAddonTheInstanceDoesNotHoldAnswersItsError() => WithInstance(async (instance, installPath) =>
        {
            var result = await Send(cb => new MinecraftUpdateInstalledAddonEnabledRequest(Guid1, 5, true, cb), Minecraft);

            Assert.False(result.success);
            // The instance was built without mods, so looking up addon 5 fails, and the error
            // names both the addon id and the instance id.
            Assert.Equal("Addon: 5 not found for instance: " + Guid1, result.error);
        });

        [Fact]
        public async Task InstancePropertiesGoToTheCustomProfileAndMalformedOnesAnswerTheParseError()
        {
            var profiles = new Mock<ICustomProfileAppService>();
            Action<ContainerBuilder> services = b => b.RegisterInstance(profiles.Object).As<ICustomProfileAppService>();

            var result = await Send(cb => new MinecraftUpdateInstancePropertiesRequest(Guid1, "{\"name\":\"Renamed\",\"allocatedMemory\":4096}", cb), services);
            var malformed = await Send(cb => new MinecraftUpdateInstancePropertiesRequest(Guid1, "{not json", cb), services);

            Assert.True(result.success, result.error);
            // Both camel-cased keys must arrive on the update model, which is passed together with
            // the instance id.
            profiles.Verify(p => p.Update(Guid1, It.Is<UpdateModpackPropertiesRequest>(r => r.Name == "Renamed" && r.AllocatedMemory == 4096)), Times.Once);
            Assert.False(malformed.success);
        }

        [Fact]
        public async Task ExportTreeIsTheMinecraftTreeOfTheInstance()
        {
            var tree = new ExportModpackItem("Pack", "/p", null, false, null, true, null, null, null, new ExportModpackItem[0]);
            var exports = new Mock<IModpacksExportService>();
            // The mock answers only for the Minecraft game id as an int together with Guid1, so
            // the handler must ask with both.
            exports.Setup(e => e.GetExportTreeAsync((int)GameId.Minecraft, Guid1)).ReturnsAsync(tree);

            var result = await Send(cb => new MinecraftGetExportTreeRequest(Guid1, cb), b => b.RegisterInstance(exports.Object).As<IModpacksExportService>());

            Assert.True(result.success, result.error);
            // Assert.Same shows the handler hands back the service's tree object itself rather
            // than a rebuilt one.
            Assert.Same(tree, ((CallbackResult<ExportModpackItem>)result).data);
        }
    }
}
