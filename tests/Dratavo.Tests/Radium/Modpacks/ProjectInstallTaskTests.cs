/*
 * Runs ProjectInstallTask against mocked repositories and a real file system service, and checks
 * that a single-file Stardew Valley project ends up in the modpack's mods folder. SingleFileTask
 * sets up three things: a project whose category section uses the copy-file package type, a
 * modpack rooted in the per-test temp folder, and a file service that answers every query with a
 * path the test has already written. The test writes that download, runs the task, and reads the
 * copy back from mods under the file's name.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Events.Projects;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Enabler;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Mods;
using Dratavo.Tests.Services;
using Moq;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Radium.Modpacks
{
    /// <summary>
    /// ProjectInstallTask installing one project into a modpack, with the download stood in by a
    /// file in a temp folder.
    /// </summary>
    public class ProjectInstallTaskTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own folder,
        /// created here and deleted with all its contents in Dispose.
        /// </summary>
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pit-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Builds a task that installs file `file` of project 7 into a fresh modpack, where
        /// `downloaded` is the path the file service returns for the download.
        /// </summary>
        private ProjectInstallTask SingleFileTask(ProjectFile file, string downloaded)
        {
            var project = Project(7, (int)GameId.StardewValley, file);
            // With CopyFile as the package type, the test expects the download to be copied as one
            // file rather than extracted.
            project.CategorySection = new CategorySection { PackageType = GameSectionPackageMapPackageType.CopyFile };
            // The install path is _root, so the asserted target _root/mods/<FileName> lies inside
            // the per-test folder.
            var modpack = new ModpackInstance(Guid.NewGuid().ToString(), "Pack", null, null, null, null, _root, GameId.StardewValley, 1, null, null, true, null);

            var modpacks = new Mock<IModpackInstanceRepository>();
            modpacks.Setup(m => m.GetModpack(modpack.Id)).Returns(modpack);
            var projects = new Mock<IProjectRepository>();
            // Moq matches these arguments exactly (project 7, true, false). A loose mock returns
            // null for any other combination.
            projects.Setup(p => p.GetProjectByIdAsync(7, true, false)).ReturnsAsync(project);
            projects.Setup(p => p.GetAddonFileById(7, file.Id, true)).Returns(file);
            var specs = new Mock<Dratavo.Domain.Games.Specifications.IGameSpecificationsService>();
            specs.Setup(s => s.GetProjectSpecifications(project)).Returns(new ProjectSpecifications(false, false));
            var files = new Mock<IProjectFileService>();
            // Any FileQueryArgs resolves to the prepared file, so the test does not depend on how
            // the task builds its query.
            files.Setup(f => f.GetAsync(It.IsAny<FileQueryArgs>())).ReturnsAsync(downloaded);

            // The task gets project 7 and the file id, and the project is also wrapped in a
            // ProjectAdapter. Several dependencies are passed as null.
            return new ProjectInstallTask(new RecordingLogger(), null, new Dratavo.TechService.IO.FileSystemService(), Mock.Of<IProjectStatusService>(),
                modpacks.Object, Mock.Of<IGameRepository>(), null, Mock.Of<IInstalledModService>(), projects.Object, Mock.Of<IAnalyticsService>(),
                Mock.Of<IModFilePathFinder>(), null, specs.Object, Mock.Of<IProjectInstallOperationHooks>(), files.Object, Mock.Of<IProjectEnablerService>(),
                null, new ProjectAdapter(project), modpack.Id, 7, file.Id, null);
        }

        [Fact]
        public async Task ASingleFileProjectIsCopiedFromItsDownloadIntoTheModsFolder()
        {
            var file = File(11, DateTime.UtcNow);
            var downloaded = Path.Combine(_root, "download.tmp");
            System.IO.File.WriteAllText(downloaded, "mod");

            // The cast fails with InvalidCastException if RunAsync returns any other event-args
            // type, which fails the test.
            var result = (ProjectInstallCompletedEventArgs)await SingleFileTask(file, downloaded).RunAsync();

            Assert.Equal(ProjectInstallCode.Success, result.Code);
            // The content "mod" written to download.tmp must reappear under the file's own name,
            // not the temporary one.
            Assert.Equal("mod", System.IO.File.ReadAllText(Path.Combine(_root, "mods", file.FileName)));
        }
    }
}
