/*
 * Builds an Autofac container from TechServiceModule and MigrationsModule, with only a logger and
 * a Sentry service registered beside them, and resolves each listed service. Resolve throws when a
 * service or any of its dependencies has no registration, so every resolve that succeeds shows
 * those two modules and the two instances are enough.
 */
using Autofac;
using Dratavo.Common.Sentry;
using Dratavo.Db;
using Dratavo.Db.Migrations;
using Dratavo.Domain.IO;
using Dratavo.Domain.Modpacks.Journal;
using Dratavo.Domain.Platform;
using Dratavo.Logging;
using Dratavo.TechService;
using Dratavo.TechService.Processes;
using Xunit;

namespace Dratavo.Tests.Services
{
    public class ContainerTests
    {
        [Fact]
        public void TechServiceModuleGivesTheServicesThatNeedOnlyItAndTheLogger()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new RecordingLogger()).As<ILogger>();
            builder.RegisterInstance(new RecordingSentry()).As<ISentryService>();
            builder.RegisterModule<TechServiceModule>();
            builder.RegisterModule<MigrationsModule>();

            // Disposing the container also disposes the disposable instances it created during the
            // resolves.
            using (var container = builder.Build())
            {
                Assert.NotNull(container.Resolve<ISqliteService>());
                Assert.NotNull(container.Resolve<IMigrationService>());
                Assert.NotNull(container.Resolve<IFileSystemService>());
                Assert.NotNull(container.Resolve<Dratavo.Domain.IO.IPathExService>());
                Assert.NotNull(container.Resolve<IFileArchiveService>());
                Assert.NotNull(container.Resolve<IProcessRunner>());
                Assert.NotNull(container.Resolve<IInstallJournalService>());
                Assert.NotNull(container.Resolve<IPlatformResolver>());
                Assert.NotNull(container.Resolve<ISymbolicLinkService>());
            }
        }
    }
}
