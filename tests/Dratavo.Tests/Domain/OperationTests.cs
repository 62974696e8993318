/*
 * Runs the program's migrations on a temporary SQLite file and stores operations through
 * ProjectOperationRepository. It checks that the startup service marks Pending and InProgress
 * operations Failed while Completed ones stay. A second test covers the in-memory registry:
 * cancelling an id cancels its token and removes the entry, while repeated and unknown ids pass
 * without error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dratavo.Db;
using Dratavo.Db.Database;
using Dratavo.Db.Migrations;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Domain.Services.Operation;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.Mappers.Profiles;
using Dratavo.TechService.Operation;
using Dratavo.Tests.Services;
using Xunit;

namespace Dratavo.Tests.Domain
{
    public class OperationTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dratavo-ops-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // An IOException during cleanup is swallowed so it cannot fail a finished test; other
            // exceptions still propagate.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        [Fact]
        public async Task OperationsLeftPendingOrInProgressByAnEarlierRunAreMarkedFailedOnStartup()
        {
            var dbPath = Path.Combine(_dir, "app.db");
            Directory.CreateDirectory(_dir);
            var logger = new RecordingLogger();
            // The schema is created before SqliteService opens the same file.
            new MigrationService(logger, null, new RecordingSentry()).RunMigrations(dbPath);
            using (var db = new SqliteService(logger))
            {
                await db.InitializeAsync(dbPath);
                var mapper = new ModelMapper(new MapperConfiguration(cfg => cfg.AddProfile<ProjectOperationMappingProfile>()).CreateMapper());
                var repository = new ProjectOperationRepository(db, mapper);
                // One operation per status, so each branch of the startup rule is exercised.
                foreach (var (id, status) in new[] { ("a", ProjectOperationStatus.InProgress), ("b", ProjectOperationStatus.Pending), ("c", ProjectOperationStatus.Completed) })
                {
                    await repository.AddAsync(new ProjectOperationItem(id, 432, 10, 20, "Mod", status, "Author", null, "pack", ProjectType.Mod));
                }

                await new ProjectOperationStartupService(logger, repository).InitializeAsync();

                // Statuses are read back from the database, so the change must have been saved,
                // not only made on copies in memory.
                var statuses = (await repository.GetAllAsync()).ToDictionary(o => o.OperationId, o => o.Status);
                Assert.Equal(ProjectOperationStatus.Failed, statuses["a"]);
                Assert.Equal(ProjectOperationStatus.Failed, statuses["b"]);
                Assert.Equal(ProjectOperationStatus.Completed, statuses["c"]);
            }
        }

        [Fact]
        public void CancellingAnOperationCancelsItsTokenAndForgetsIt()
        {
            var operations = new OperationRepository(new RecordingLogger());
            var token = new Dratavo.Radium.InstallManagement.InstallToken();
            // The same InstallToken fills both token arguments of the context.
            operations.Add("op", new Dratavo.Domain.Operation.OperationContext("op", token, token, true, true));
            var cancellation = new CancellationService(operations);

            // None of these calls may throw; the first removes the entry, so the second call and
            // the unknown id find nothing.
            cancellation.CancelOperation("op");
            cancellation.CancelOperation("op");
            cancellation.CancelOperation("unknown");

            Assert.True(token.IsCancellationRequested);
            Assert.False(operations.TryGet("op", out _));
        }
    }
}
