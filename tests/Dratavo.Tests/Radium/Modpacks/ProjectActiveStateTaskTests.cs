using System;
using System.Threading.Tasks;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Enabler;
using Dratavo.Logging;
using Dratavo.Radium.Games.Instance;
using Dratavo.Radium.Modpacks;
using Dratavo.Tests.Services;
using Moq;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Radium.Modpacks
{
    public class ProjectActiveStateTaskTests
    {
        [Fact]
        public async Task AModpackProjectIsSwitchedInTheModsFolderAndAnUnknownInstanceFails()
        {
            var file = File(7, new DateTime(2024, 1, 1));
            var project = Installed(Project(7, (int)GameId.StardewValley, file), file);
            var modpack = new ModpackInstance("pack", "Pack", null, null, null, null, "/packs/pack", GameId.StardewValley, 1, null, new[] { project }, true, null);
            var modpacks = new Mock<IModpackInstanceRepository>();
            modpacks.Setup(r => r.TryGet("pack", out modpack)).Returns(true);
            var enabler = new Mock<IProjectEnablerService>();

            var builder = new ContainerBuilder();
            builder.RegisterModule<ModpacksModule>();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(modpacks.Object).As<IModpackInstanceRepository>();
            builder.RegisterInstance(new Mock<IGameInstanceRepository>().Object).As<IGameInstanceRepository>();
            builder.RegisterInstance(enabler.Object).As<IProjectEnablerService>();
            using var container = builder.Build();
            var factory = container.Resolve<IChangeProjectActiveStateTaskFactory>();

            await factory.ChangeProjectActiveStateTask(null, (int)GameId.StardewValley, "pack", project.InstanceID.ToString(), false).RunImmediatelyAsync();
            enabler.Verify(e => e.ChangeProjectActiveState(GameId.StardewValley, "pack", project, modpack.InstalledProjects, false, modpack.ModsDirectory.FullName));

            var unknown = factory.ChangeProjectActiveStateTask(null, (int)GameId.StardewValley, Guid.NewGuid().ToString(), "x", true);
            await Assert.ThrowsAsync<Exception>(() => unknown.RunImmediatelyAsync());
        }
    }
}
