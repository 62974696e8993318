/*
 * Sends the games, mods, modpack and game-instance API requests through ApiMediator with Moq mocks
 * for the repositories and services each handler reaches, and also calls GameService,
 * InstalledModsAppService and ModpacksAppService directly. The private Make helper builds such a
 * service from a few given objects and gives every other interface parameter a loose mock, so each
 * test sets up only the calls it checks. Answers come back as CallbackResult and are cast to the
 * typed result when a test reads its data. DomainFixtures supplies the projects, files and
 * installed projects for the modpack tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Dratavo.AppService.Minecraft.Errors;
using Dratavo.AppService.Modpacks;
using Dratavo.AppService.Mods;
using Dratavo.Common.Sentry;
using Dratavo.Common.Threading;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Create;
using Dratavo.Domain.Modpacks.Export;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.Games;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using Dratavo.Radium.Games;
using Dratavo.Radium.Modpacks;
using Dratavo.Tests.Services;
using FenlaLia.Contract;
using Moq;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Api
{
    /// <summary>
    /// The games, modpack-project and create-modpack API methods, through the mediator as the API
    /// adapter sends them, or through the app service they call.
    /// </summary>
    public class GameModAndModpackCallsTests
    {
        /// <summary>
        /// Forwards to ApiMediator.Send, which waits for the handler's callback rather than for the
        /// send itself.
        /// </summary>
        private static Task<CallbackResult> Send(Action<ContainerBuilder> register, Func<Action<object>, Dratavo.Plugin.API.Requests.ApiRequestBase> request)
            => ApiMediator.Send(register, request);

        [Fact]
        public async Task APathNoSupportedGameClaimsIsAnsweredAsNotFound()
        {
            var games = new Mock<IGameRepository>();
            games.SetupGet(g => g.GamesSupportingAddons).Returns(new List<Game>());
            var result = await Send(b =>
            {
                // RegisterInstance registers under the argument's compile-time type, here the
                // concrete GameService. Make gives it the empty game list, a logger, a real
                // exclusive scheduler, and loose mocks for its other interface parameters.
                b.RegisterInstance(Make<GameService>(games.Object, new RecordingLogger(), new ExclusiveTaskScheduler()));
            }, cb => new AddGameFromPathRequest("/no/game/here", cb));

            // The cast throws if the handler answers with a result type other than
            // DetectGameFromPathResult. A path that no game claims gives a failed result that
            // still carries data: status GameNotFound and GameID -1.
            var data = ((CallbackResult<DetectGameFromPathResult>)result).data;
            Assert.False(result.success);
            Assert.Equal(Dratavo.Radium.Addons.Enumerations.DetectGameInstanceStatus.GameNotFound, data.Status);
            Assert.Equal(-1, data.GameID);
        }

        [Fact]
        public async Task ACreateModpackRequestReachesTheServiceAsTheMappedArgsAndAnswersTheNewId()
        {
            var modpacks = new Mock<IModpackInstanceService>();
            CreateModpackArgs args = null;
            // The callback captures the args that the mapper built from the request JSON, and the
            // mock answers "new-id" for any args.
            modpacks.Setup(m => m.CreateModpackAsync(It.IsAny<CreateModpackArgs>())).Callback<CreateModpackArgs>(a => args = a).ReturnsAsync("new-id");

            var result = await Send(b =>
                {
                    b.RegisterInstance(modpacks.Object).As<IModpackInstanceService>();
                    b.RegisterInstance(new Mock<Dratavo.Domain.Minecraft.Profile.ICustomProfileNameValidator>().Object);
                },
                cb => new CreateModpackRequest("{\"gameId\":\"432\",\"name\":\"Pack A\",\"gameVersion\":\"1.20.1\",\"modloaderVersionString\":\"forge-47\",\"installSource\":0}", cb));

            // Passing result.error as the message shows the handler's error text if this assertion
            // fails.
            Assert.True(result.success, result.error);
            Assert.Equal("new-id", ((CallbackResult<string>)result).data);
            Assert.Equal(432, args.GameId);
            Assert.Equal("Pack A", args.Name);
            Assert.Equal("1.20.1", args.GameVersion);
            Assert.Equal("forge-47", args.ModloaderVersionString);
        }

        [Fact]
        public async Task DetectingAGameTheCatalogueDoesNotHoldIsAnsweredAsAFailure()
        {
            // The loose repository mock has no game set up, so game 99 is unknown and the error
            // text has to name the id.
            var result = await Send(b => b.RegisterInstance(Make<GameService>(new Mock<IGameRepository>().Object, new RecordingLogger(), new ExclusiveTaskScheduler())),
                cb => new DetectGameRequest(99, "/no/game/here", cb));

            Assert.False(result.success);
            Assert.Contains("99", result.error);
        }

        [Fact]
        public async Task AQuickGameScanAfterAPathDetectionWasStoppedStillDetects()
        {
            var game = new Game();
            // Id and GameDetectionHints are set through reflection. The hints are an empty array,
            // so the game has no hints to follow.
            typeof(Game).GetProperty(nameof(Game.Id)).SetValue(game, (int)GameId.StardewValley);
            typeof(Game).GetProperty(nameof(Game.GameDetectionHints)).SetValue(game, new GameDetectionHint[0]);
            var games = new Mock<IGameRepository>();
            games.SetupGet(g => g.GamesSupportingAddons).Returns(new List<Game> { game });
            var settings = new Mock<Dratavo.Domain.Settings.ISettingsRepository>();
            settings.Setup(s => s.GetGameSettings(game.Id)).Returns(new Dratavo.Domain.Settings.GameSettings { GameID = game.Id });
            var detectors = new Mock<Dratavo.Domain.Games.Detection.IGameDetectorFactory>();
            var detecting = new TaskCompletionSource<bool>();
            var scheduler = new Mock<IExclusiveTaskScheduler>();
            // The mock never runs the action passed to Run. Every Run returns the same task, which
            // the test completes later, so the path detection stays pending while StopScan is
            // called.
            scheduler.Setup(s => s.Run(It.IsAny<Action>())).Returns(detecting.Task);
            var logger = new RecordingLogger();
            var service = Make<GameService>(games.Object, settings.Object, detectors.Object, scheduler.Object, logger, new Dratavo.Radium.DesktopService.Features.Mods.DrivesService(logger));

            // The order matters: start a path detection, stop the scan while it is pending, let it
            // finish, and only then run a quick scan.
            var detection = service.DetectGameAsync("/some/game");
            service.StopScan();
            detecting.SetResult(true);
            await detection;
            service.DetectGames();

            // Moq's Verify with no Times means at least once. After the stop, the quick scan still
            // has to ask the factory for a Stardew detector.
            detectors.Verify(d => d.Create(GameId.StardewValley));
        }

        [Fact]
        public async Task RepairingFolderPermissionsAnswersTheInstancesRepairOutcome()
        {
            var guid = Guid.NewGuid();
            var instance = new Mock<IGameInstance>();
            // The mock calls the repair callback at once with success and an empty message, so the
            // request is answered without waiting.
            instance.Setup(i => i.RepairFolderPermissions(It.IsAny<RepairFolderPermissionsCallback>()))
                .Callback<RepairFolderPermissionsCallback>(done => done(true, ""));
            var instances = new Mock<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            var found = instance.Object;
            // This TryGet setup matches only this guid and gives back the instance through the out
            // parameter.
            instances.Setup(r => r.TryGet(guid, out found)).Returns(true);
            Action<ContainerBuilder> register = b => b.RegisterInstance(instances.Object);

            Assert.True((await Send(register, cb => new Dratavo.Plugin.API.Requests.GameInstance.RepairFolderPermissionsRequest(guid.ToString(), cb))).success);
            // For any other guid the loose mock's TryGet returns false, so the same request has to
            // be answered as a failure.
            Assert.False((await Send(register, cb => new Dratavo.Plugin.API.Requests.GameInstance.RepairFolderPermissionsRequest(Guid.NewGuid().ToString(), cb))).success);
        }

        [Fact]
        public async Task RenamingAGameInstanceKeepsItsModdingFolderAndAddons()
        {
            var guid = Guid.NewGuid();
            var instance = new Mock<IGameInstance>();
            // The instance already has a modding folder. The JSON below names only the new name,
            // so the rename must leave both the folder and the addons alone.
            instance.SetupGet(i => i.PreferenceModdingFolderPath).Returns("/games/mods");
            var instances = new Mock<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            var found = instance.Object;
            instances.Setup(r => r.TryGet(guid, out found)).Returns(true);

            var result = await Send(b =>
            {
                b.RegisterInstance(instances.Object);
                b.RegisterInstance(new Mock<Dratavo.Radium.Mods.IProjectUpdateService>().Object);
                b.RegisterInstance(new Mock<Dratavo.Radium.Games.Instance.IGameInstanceService>().Object);
                b.RegisterInstance(new Mock<Dratavo.Domain.Games.Instance.IGameInstanceScanService>().Object);
            }, cb => new Dratavo.Plugin.API.Requests.GameInstance.UpdateGameInstancePropertiesRequest(guid.ToString(), "{\"name\":\"Renamed\"}", cb));

            Assert.True(result.success);
            instance.VerifySet(i => i.Name = "Renamed");
            // Times.Never fails if the update removed the addons or assigned the modding folder
            // path at all, even to the same value.
            instance.Verify(i => i.RemoveAllAddons(), Times.Never());
            instance.VerifySet(i => i.PreferenceModdingFolderPath = It.IsAny<string>(), Times.Never());
        }

        [Fact]
        public async Task InstalledModsAreAnsweredAsTheAppServiceListsThem()
        {
            var mods = new Mock<IInstalledModsAppService>();
            var listed = new global::FenlaLia.Contract.Project.InstalledModModel[0];
            mods.Setup(m => m.GetAll("g")).ReturnsAsync(listed);

            var result = await Send(b => b.RegisterInstance(mods.Object), cb => new Dratavo.Plugin.API.Requests.Mods.GetInstalledModsRequest("g", cb));

            Assert.True(result.success);
            // Assert.Same checks that the handler answers with the very array the app service
            // returned, not a copy.
            Assert.Same(listed, ((CallbackResult<global::FenlaLia.Contract.Project.InstalledModModel[]>)result).data);
        }

        [Fact]
        public async Task InstallingAProjectToAModpackAnswersTheModpackInstallsOutcome()
        {
            var mods = new Mock<IInstalledModsAppService>();
            // The setup matches only these exact arguments. The failed CommonAddonResponse has to
            // come back as success false with its Error copied into the answer's error.
            mods.Setup(m => m.InstallProjectToModpackAsync("pack", 7, 70, InstallSource.Default))
                .ReturnsAsync(new Dratavo.Radium.DesktopService.Features.Mods.Contracts.CommonAddonResponse(false) { Error = "no file" });

            var result = await Send(b => b.RegisterInstance(mods.Object), cb => new InstallProjectToModpackRequest("pack", 7, 70, InstallSource.Default, cb));

            Assert.False(result.success);
            Assert.Equal("no file", result.error);
        }

        [Fact]
        public async Task UpdatingAProjectInAModpackAnswersTheModpackUpdatesOutcome()
        {
            var mods = new Mock<IInstalledModsAppService>();
            mods.Setup(m => m.UpdateProjectInModpackAsync("pack", 7, 71))
                .ReturnsAsync(new Dratavo.Radium.DesktopService.Features.Mods.Contracts.CommonAddonResponse(false) { Error = "locked" });

            var result = await Send(b => b.RegisterInstance(mods.Object), cb => new UpdateProjectInModpackRequest("pack", 7, 71, cb));

            // Only the error is checked: it has to be the app service's "locked" text.
            Assert.Equal("locked", result.error);
        }

        [Fact]
        public async Task InstallingAModAnswersTheInstallsOutcome()
        {
            var mods = new Mock<IInstalledModsAppService>();
            mods.Setup(m => m.InstallModAsync("g", 7, 70, InstallSource.Default))
                .ReturnsAsync(new Dratavo.Radium.DesktopService.Features.Mods.Contracts.CommonAddonResponse(false) { Error = "no file" });

            var result = await Send(b => b.RegisterInstance(mods.Object),
                cb => new Dratavo.Plugin.API.Requests.Mods.InstallModRequest("g", 7, 70, InstallSource.Default, "{\"name\":\"Mod\"}", cb));

            Assert.False(result.success);
            Assert.Equal("no file", result.error);
        }

        [Fact]
        public async Task UpdatingAModAnswersTheUpdatesOutcome()
        {
            var mods = new Mock<IInstalledModsAppService>();
            mods.Setup(m => m.UpdateModAsync("g", 7, 71))
                .ReturnsAsync(new Dratavo.Radium.DesktopService.Features.Mods.Contracts.CommonAddonResponse(false) { Error = "locked" });

            var result = await Send(b => b.RegisterInstance(mods.Object),
                cb => new Dratavo.Plugin.API.Requests.Mods.UpdateModRequest("g", 7, 71, null, cb));

            Assert.False(result.success);
            Assert.Equal("locked", result.error);
        }

        [Fact]
        public void APropertyChangeNamingAModByProjectIdReachesThatInstalledMod()
        {
            var guid = Guid.NewGuid();
            var addon = new Dratavo.Radium.Addons.AddonInstance();
            addon.SetInstanceID(Guid.NewGuid());
            var instance = new Mock<IGameInstance>();
            // The change names the mod by project id 7, and the instance finds the AddonInstance
            // for that id.
            instance.Setup(i => i.GetInstalledModByModID(7)).Returns(addon);
            var found = instance.Object;
            var instances = new Mock<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            instances.Setup(r => r.Get(guid.ToString())).Returns(found);
            // Both Get and TryGet are set up, so the instance is found whichever lookup the
            // service uses.
            instances.Setup(r => r.TryGet(guid, out found)).Returns(true);
            var service = Make<InstalledModsAppService>(new RecordingLogger(), instances.Object);

            service.UpdateInstalledModProperties(new Dratavo.Radium.DesktopService.Features.Mods.Contracts.UpdateInstalledAddonPropertiesChange { GameInstanceGuid = guid.ToString(), AddonId = 7, IsIgnored = true });

            // The service has to go on to look the mod up again by the found AddonInstance's ID.
            instance.Verify(i => i.GetInstalledModByID(addon.ID));
        }

        [Fact]
        public void AStardewInstallFailsItsPrerequisitesCheckUntilSmapiIsInItsFolder()
        {
            // GameFolder is disposed at the end of the test. Its instance mock is given the
            // Stardew game type so that the Stardew prerequisite detector is used.
            using var folder = new Dratavo.Tests.Games.GameFolder();
            var guid = Guid.NewGuid();
            folder.Instance.SetupGet(i => i.GameTypeID).Returns((int)GameId.StardewValley);
            var found = folder.Instance.Object;
            var instances = new Mock<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            instances.Setup(r => r.TryGet(guid, out found)).Returns(true);
            var builder = new ContainerBuilder();
            // The real game adapter module, platform resolver and file system service are used, so
            // the prerequisite detector reads the real folder on disk. The other services it needs
            // are mocks.
            builder.RegisterModule<Dratavo.Radium.Games.Adapters.GameAdapterModule>();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(instances.Object).As<Dratavo.Radium.Games.Instance.IGameInstanceRepository>();
            builder.RegisterType<Dratavo.TechService.Platform.PlatformResolver>().As<Dratavo.Domain.Platform.IPlatformResolver>();
            builder.RegisterType<Dratavo.TechService.IO.FileSystemService>().AsImplementedInterfaces();
            builder.RegisterInstance(new Mock<Dratavo.Radium.Games.Steam.ISteamService>().Object).As<Dratavo.Radium.Games.Steam.ISteamService>();
            builder.RegisterInstance(new Mock<Dratavo.Common.IO.IJsonFileParser>().Object).As<Dratavo.Common.IO.IJsonFileParser>();
            builder.RegisterInstance(new Mock<IGameModSyncService>().Object).As<IGameModSyncService>();
            using var container = builder.Build();
            var service = Make<InstalledModsAppService>(new RecordingLogger(), instances.Object,
                container.Resolve<Dratavo.Domain.Games.Prerequisites.IGamePrerequisiteDetectorFactory>());

            var missing = service.CheckGamePrerequisites(guid.ToString());
            // SMAPI counts as installed once this file and the smapi-internal directory exist in
            // the game folder.
            folder.File("StardewModdingAPI");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder.Root, "smapi-internal"));
            var installed = service.CheckGamePrerequisites(guid.ToString());

            // A missing prerequisite is not a failed check: Success stays true and the reason is
            // given as ErrorCode SMAPINotFound. With SMAPI present, Error is null.
            Assert.True(missing.Success);
            Assert.Equal(Dratavo.Domain.Projects.Operation.OperationErrorReason.SMAPINotFound, missing.ErrorCode);
            Assert.True(installed.Success);
            Assert.Null(installed.Error);
        }

        /// <summary>The service over the given objects, and a loose mock for each other interface it takes.</summary>
        private static T Make<T>(params object[] given)
        {
            var constructor = typeof(T).GetConstructors().Single();
            return (T)constructor.Invoke(constructor.GetParameters().Select(p => given.FirstOrDefault(p.ParameterType.IsInstanceOfType)
                ?? (p.ParameterType.IsInterface ? ((Mock)Activator.CreateInstance(typeof(Mock<>).MakeGenericType(p.ParameterType))).Object : null)).ToArray());
        }

        [Fact]
        public void RemovingProjectsFromAModpackUninstallsTheProjectsOfThoseModIdsOnly()
        {
            // Builds a Stardew project that is installed with the given file.
            ProjectInstance Mod(int id, ProjectFile file) => Installed(Project(id, (int)GameId.StardewValley, file), file);
            var kept = Mod(7, File(70, new DateTime(2024, 1, 1)));
            var removed = Mod(8, File(80, new DateTime(2024, 1, 1)));
            var modpack = new ModpackInstance("pack", "Pack", null, null, null, null, "/packs/pack", GameId.StardewValley, 1, null, new[] { kept, removed }, true, null);
            var repository = new Mock<IModpackInstanceRepository>();
            repository.Setup(r => r.GetModpack("pack")).Returns(modpack);
            var files = new Mock<IInstalledModService>();
            var service = Make<InstalledModsAppService>(new RecordingLogger(), repository.Object, files.Object);

            // ToArray forces the whole removal to run before the asserts. Id 9 is not in the
            // modpack and yields no response, so only id 8 is answered.
            var responses = service.RemoveProjectsFromModpack("pack", new[] { 8, 9 }).ToArray();

            Assert.Equal(8, Assert.Single(responses).modId);
            Assert.True(responses[0].success, responses[0].error);
            // Only the removed project leaves InstalledProjects. Its files are deleted, and the
            // repository is saved.
            Assert.Equal(new[] { kept }, modpack.InstalledProjects);
            files.Verify(f => f.DeleteProjectFiles(modpack, removed));
            repository.Verify(r => r.SaveToDisk());
            // The result is not enumerated inside Assert.Throws, so an unknown modpack id has to
            // throw when RemoveProjectsFromModpack is called, not lazily.
            Assert.Throws<ModpackNotFoundException>(() => service.RemoveProjectsFromModpack("none", new[] { 8 }));
        }

        [Fact]
        public async Task AModpackExportTreeIsTheTreeOfTheModpacksGame()
        {
            var modpack = new ModpackInstance("pack", "Pack", null, null, null, null, "/packs/pack", GameId.StardewValley, 1, null, null, true, null);
            var repository = new Mock<IModpackInstanceRepository>();
            repository.Setup(r => r.GetModpack("pack")).Returns(modpack);
            var export = new Mock<IModpacksExportService>();
            var config = new ExportModpackItem("config", "config", true, false, null, true, false, null, null, new ExportModpackItem[0]);
            // The setup matches only the Stardew game id and "pack", so the service has to look up
            // the modpack's game before asking for its tree.
            export.Setup(e => e.GetExportTreeAsync((int)GameId.StardewValley, "pack"))
                .ReturnsAsync(new ExportModpackItem("pack", "", null, false, null, true, null, null, null, new[] { config }));
            var service = Make<ModpacksAppService>(new RecordingLogger(), repository.Object, export.Object);

            var tree = await service.GetExportTreeAsync("pack");

            Assert.Equal("pack", tree.Name);
            // The tree is checked as the export service built it, with the one config child still
            // marked as selected.
            Assert.Equal("config", Assert.Single(tree.Children).Path);
            Assert.True(tree.Children[0].IsSelected);
            // An unknown modpack id has to fault the returned task with ModpackNotFoundException.
            await Assert.ThrowsAsync<ModpackNotFoundException>(() => service.GetExportTreeAsync("none"));
        }
    }
}
