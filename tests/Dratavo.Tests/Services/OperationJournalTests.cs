/*
 * Tests for keeping project operations in SQLite and install journals on disk, each run against a
 * fresh temporary folder. For operations, a database file is migrated, opened, and used through
 * the repository with an AutoMapper mapping in both directions, or through the service to check
 * how a failed save is reported. For journals, the service writes, reads and deletes a JSON file
 * in an install folder and turns a broken file into no journal. Dispose removes the folder
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dratavo.Db;
using Dratavo.Db.Migrations;
using Dratavo.Db.Models;
using Dratavo.Domain.Modpacks.Journal;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Model.Mapping;
using Dratavo.TechService.Modpacks.Journal;
using Dratavo.TechService.Operation;
using Xunit;

namespace Dratavo.Tests.Services
{
    public class OperationJournalTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test class instance keeps each test's files apart, since xUnit builds a
        /// new instance for every test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dratavo-ops-" + Guid.NewGuid().ToString("N"));
        private readonly RecordingLogger _logger = new RecordingLogger();

        /// <summary>
        /// Migrations must run before the service opens the file, so the tables exist; the caller
        /// gets the open database through the out parameter and disposes it.
        /// </summary>
        private ProjectOperationRepository OpenRepository(out SqliteService db)
        {
            var path = Path.Combine(_dir, "app.db");
            Directory.CreateDirectory(_dir);
            new MigrationService(_logger, new Dratavo.TechService.IO.FileSystemService(), new RecordingSentry()).RunMigrations(path);
            db = new SqliteService(_logger);
            db.InitializeAsync(path).GetAwaiter().GetResult();
            // Both directions are mapped because the repository writes items and also reads rows
            // back into items.
            var mapper = new MapperConfiguration(c =>
            {
                c.CreateMap<ProjectOperationItem, ProjectOperationDatabaseModel>();
                c.CreateMap<ProjectOperationDatabaseModel, ProjectOperationItem>();
            }).CreateMapper();
            return new ProjectOperationRepository(db, new ModelMapper(mapper));
        }

        /// <summary>
        /// Only id, status, title and instance vary between calls; the other values are the same
        /// for every operation built here.
        /// </summary>
        private static ProjectOperationItem Operation(string id, ProjectOperationStatus status, string title, string instanceId) =>
            new ProjectOperationItem(id, 432, 10, 20, title, status, "author", null, instanceId, ProjectType.Mod);

        [Fact]
        public async Task SavingAnOperationAgainUpdatesOnlyItsStatusAndInstance()
        {
            var repository = OpenRepository(out var db);
            using (db)
            {
                // The second add reuses "op-1", so the test checks a re-save rather than a second
                // row.
                await repository.AddAsync(Operation("op-1", ProjectOperationStatus.InProgress, "First title", "instance-a"));
                await repository.AddAsync(Operation("op-1", ProjectOperationStatus.Completed, "Second title", "instance-b"));
                await repository.AddAsync(Operation("op-2", ProjectOperationStatus.InProgress, "Other", null));

                var saved = await repository.GetByOperationIdAsync("op-1");
                Assert.Equal(ProjectOperationStatus.Completed, saved.Status);
                Assert.Equal("instance-b", saved.InstanceId);
                // Status and instance follow the second save, but the title stays "First title",
                // so a re-save does not overwrite the other columns.
                Assert.Equal("First title", saved.Title);
                Assert.NotEqual(default, saved.CreationDate);
                // Only "op-2" is still InProgress after "op-1" moved to Completed.
                Assert.Equal(new[] { "op-2" }, (await repository.GetByStatusAsync(ProjectOperationStatus.InProgress)).Select(o => o.OperationId));

                // One call deletes both ids; afterwards the table must be empty.
                await repository.DeleteAsync(new[] { "op-1", "op-2" });
                Assert.False(await repository.ExistsAsync("op-1"));
                Assert.Empty(await repository.GetAllAsync());
            }
        }

        [Fact]
        public async Task AFailedSaveIsReportedWithItsSqlAndNotThrown()
        {
            var db = new SqliteService(_logger);
            Directory.CreateDirectory(_dir);
            // No migrations are run on this file, and the test expects the save to fail against
            // it.
            await db.InitializeAsync(Path.Combine(_dir, "unmigrated.db"));
            // Only the item-to-database map is needed, as this test only saves.
            var mapper = new MapperConfiguration(c => c.CreateMap<ProjectOperationItem, ProjectOperationDatabaseModel>()).CreateMapper();
            var analytics = new RecordingAnalytics();
            var sentry = new RecordingSentry();
            var service = new ProjectOperationService(new ProjectOperationRepository(db, new ModelMapper(mapper)), analytics, sentry, _logger);

            // The failure must not escape: the call returns normally and the error is recorded
            // instead.
            await service.SaveOperationAsync(Operation("op-1", ProjectOperationStatus.InProgress, "Title", null));

            // The test expects exactly one captured exception, of the database service's exception
            // type.
            Assert.IsType<Dratavo.Db.Database.SqliteServiceException>(Assert.Single(sentry.Captured));
            // The extras passed to Sentry carry the failed SQL text under "sql-query".
            Assert.Contains("project_operations", sentry.LastExtras["sql-query"]);
            // RecordingAnalytics stores "name error_id", so this reads as event "cf_error_v2" with
            // an error id starting "Database-".
            Assert.StartsWith("cf_error_v2 Database-", Assert.Single(analytics.Events));
            db.Dispose();
        }

        [Fact]
        public void InstallJournalIsKeptInTheInstallFolderUntilDeleted()
        {
            var service = new InstallJournalService(_logger, new InstallJournalMapper());
            var installPath = Path.Combine(_dir, "pack");

            // A missing journal reads as null, not as an error.
            Assert.Null(service.ReadJournal(installPath));
            service.WriteJournal(installPath, new InstallJournal { TaskType = OperationTaskType.ModpackImport, InstallSource = 3, GroupId = "g" });

            var journal = service.ReadJournal(installPath);
            Assert.Equal(OperationTaskType.ModpackImport, journal.TaskType);
            Assert.Equal(3, journal.InstallSource);
            Assert.Equal("g", journal.GroupId);
            // The task type is written as its enum name in quotes, not as a number, in
            // install-journal.json in the install folder.
            Assert.Contains("\"ModpackImport\"", File.ReadAllText(Path.Combine(installPath, "install-journal.json")));

            service.DeleteJournal(installPath);
            Assert.Null(service.ReadJournal(installPath));
            // None of the steps, including the reads of a missing file, may log an error.
            Assert.Empty(_logger.Errors);
        }

        [Fact]
        public void UnreadableInstallJournalReadsAsNone()
        {
            var service = new InstallJournalService(_logger, new InstallJournalMapper());
            var installPath = Path.Combine(_dir, "broken");
            Directory.CreateDirectory(installPath);
            // The file exists but holds text that cannot be parsed as JSON.
            File.WriteAllText(Path.Combine(installPath, "install-journal.json"), "{ not json");

            Assert.Null(service.ReadJournal(installPath));
            // The parse failure is logged once and then reported as no journal.
            Assert.Single(_logger.Errors);
        }

        public void Dispose()
        {
            // Directory.Delete throws DirectoryNotFoundException, which is an IOException, when a
            // test never created the folder, so that case is ignored too.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
