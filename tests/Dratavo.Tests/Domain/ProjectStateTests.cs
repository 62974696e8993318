/*
 * Checks how ProjectInstance derives HasUpdate, Status and IncludeInUpdateAll by comparing its
 * installed file with the project's latest files. It also checks how Ignored overrides the status,
 * and when a new file counts as different.
 */
using System;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Xunit;
using static Dratavo.Tests.Domain.DomainFixtures;

namespace Dratavo.Tests.Domain
{
    public class ProjectStateTests
    {
        private static readonly DateTime Old = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void NewerLatestFileMakesTheProjectOutOfDateUntilItIsInstalled()
        {
            var installed = File(1, Old);
            // Three days newer, with another fingerprint and so another module.
            var latest = File(2, Old.AddDays(3), fingerprint: 2);
            var instance = Installed(Project(10, 432, latest), installed);

            instance.RefreshStatus();
            Assert.Equal(ModStatus.OutOfDate, instance.Status);
            Assert.True(instance.IncludeInUpdateAll);

            instance.SetInstallFile(latest);
            instance.RefreshStatus();
            Assert.False(instance.HasUpdate);
            Assert.Equal(ModStatus.Normal, instance.Status);
        }

        [Fact]
        public void AnOlderFileWithAnotherAlternateFlagStillCountsAsAnUpdate()
        {
            // The latest file is a day older than the installed one, yet it counts as an update
            // because its alternate flag differs.
            var instance = Installed(Project(10, 432, File(2, Old.AddDays(-1), alternate: true)), File(1, Old));

            Assert.True(instance.HasUpdate);
        }

        [Fact]
        public void IgnoredSticksThroughRefreshAndClearingItLandsOnOutOfDate()
        {
            var instance = Installed(Project(10, 432, File(2, Old.AddDays(3))), File(1, Old));

            instance.Ignored = true;
            instance.RefreshStatus();
            Assert.Equal(ModStatus.Ignored, instance.Status);
            Assert.False(instance.IncludeInUpdateAll);

            instance.Ignored = false;
            // Clearing Ignored yields OutOfDate without another RefreshStatus, since file 2 is
            // newer.
            Assert.Equal(ModStatus.OutOfDate, instance.Status);
        }

        [Fact]
        public void AFileWithOtherModulesIsDifferentAndResetsTheNameOnDisk()
        {
            var installed = File(1, Old, fingerprint: 5);
            var instance = Installed(Project(10, 432, installed), installed);
            instance.FileNameOnDisk = "renamed.zip";

            // The same id and fingerprint 5 mean the same modules, so the custom name on disk is
            // kept.
            instance.SetInstallFile(File(1, Old, fingerprint: 5));
            Assert.Equal("renamed.zip", instance.FileNameOnDisk);

            // Fingerprint 6 gives other modules, so the name resets to the new file's name,
            // file1.zip.
            instance.SetInstallFile(File(1, Old, fingerprint: 6));
            Assert.Equal("file1.zip", instance.FileNameOnDisk);
        }

        [Fact]
        public void AFileOfTheSameIdWithoutModulesIsDifferent()
        {
            var installed = File(0, Old);
            var instance = Installed(Project(10, 432, installed), installed);

            // The local file matches the installed file's name yet still counts as different.
            Assert.True(instance.IsFileDifferent(ProjectFile.CreateLocalModFile("file0.zip", 10, null, 1)));
        }
    }
}
