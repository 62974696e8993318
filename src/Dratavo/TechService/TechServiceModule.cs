/*
 * Registers the service layer's concrete classes against their interfaces in an Autofac container,
 * and pulls in the events registrations through a nested module. Load only records registrations
 * and builds no service itself. Each type marked SingleInstance is constructed on its first
 * resolve, and that one object goes to every later consumer, with its constructor arguments filled
 * from whatever else the container holds. A few registrations expose one class under two
 * interfaces, and some interface names differ from their class names, so the interface is what to
 * follow when tracing what gets injected where.
 */
using Autofac;
using Dratavo.TechService.Analytics;
using Dratavo.TechService.Application;
using Dratavo.TechService.Discord;
using Dratavo.TechService.Events;
using Dratavo.TechService.Games;
using Dratavo.TechService.Games.Instance;
using Dratavo.TechService.IO;
using Dratavo.TechService.Mappers;
using Dratavo.TechService.Modpacks;
using Dratavo.TechService.Modpacks.Journal;
using Dratavo.TechService.Operation;
using Dratavo.TechService.Platform;
using Dratavo.TechService.Processes;
using Dratavo.TechService.Projects;
using Dratavo.TechService.Projects.Analytics;
using Dratavo.TechService.Projects.Files;
using Dratavo.TechService.Projects.Files.DeltaDiff;
using Dratavo.TechService.Projects.Files.Download;
using Dratavo.TechService.Projects.Integrity;
using Dratavo.Server.Communication;
using Dratavo.Db;
using Dratavo.Domain.Analytics;
using Dratavo.Domain.Application;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Journal;
using Dratavo.Domain.Platform;
using Dratavo.Domain.Games;
using Dratavo.Radium.Games.Instance;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files.Download;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Projects.Files.DeltaDiff;
using Dratavo.Domain.Projects.Operation;

namespace Dratavo.TechService
{
    /// <summary>
    /// Autofac module that registers the service layer. Every service here is a singleton, so each
    /// one is shared across the whole container and must tolerate concurrent use from any caller.
    /// </summary>
    public class TechServiceModule : Module
    {        
        /// <summary>
        /// Later registrations for the same interface override earlier ones in Autofac. Reordering
        /// lines only matters if two of them ever register the same service type.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Registration order does not set construction order. Autofac builds each singleton
            // the first time it is resolved and resolves its constructor arguments at that moment,
            // so SqliteService being listed first does not make it exist before its consumers. If
            // a constructor needs a dependency that nothing registers, the error appears only when
            // that service is resolved, not while this method runs.
            builder.RegisterType<SqliteService>().As<ISqliteService>().SingleInstance();
            builder.RegisterType<ProjectOperationRepository>().As<IProjectOperationRepository>().SingleInstance();
            builder.RegisterType<ProjectOperationService>().As<IProjectOperationService>().SingleInstance();
            builder.RegisterType<GameRepository>().As<IGameRepository>().SingleInstance();
            // One LocalGamesCache object lives as long as the container, so whatever it holds is
            // shared by every service that takes ILocalGamesCache.
            builder.RegisterType<LocalGamesCache>().As<ILocalGamesCache>().SingleInstance();
            builder.RegisterType<ModpackInstanceRepository>().As<IModpackInstanceRepository>().SingleInstance();
            builder.RegisterType<ModpackInstanceService>().As<IModpackInstanceService>().SingleInstance();
            builder.RegisterType<AddonServiceClient>().As<IAddonServiceClient>().SingleInstance();
            builder.RegisterType<GameInstanceExecutionQueueRepository>().As<IGameInstanceExecutionQueueRepository>().SingleInstance();
            builder.RegisterType<GameInstanceScanSingleTaskExecutor>().As<IGameInstanceScanSingleTaskExecutor>().SingleInstance();
            builder.RegisterType<InstalledProjectVerifier>().As<IInstalledProjectVerifier>().SingleInstance();
            // This unqualified ModFileVerificationService is bound to the interface reached
            // through the usings above. The Mods.Files.Integrity class with the same simple name
            // at the end of this method is a different type bound to a different interface, so
            // neither registration overrides the other and the two resolve to separate instances.
            builder.RegisterType<ModFileVerificationService>().As<IModFileVerificationService>().SingleInstance();
            builder.RegisterType<ModFilePathFinder>().As<IModFilePathFinder>().SingleInstance();
            builder.RegisterType<DownloadDetailsService>().As<IDownloadDetailsService>().SingleInstance();
            builder.RegisterType<FileCacheRepository>().As<IFileCacheRepository>().SingleInstance();
            builder.RegisterType<DeltaDiffService>().As<IDeltaDiffService>().SingleInstance();
            builder.RegisterType<ProjectFileDownloadHeadersBuilder>().As<IProjectFileDownloadHeadersBuilder>().SingleInstance();
            builder.RegisterType<ProjectFileDownloadUrlBuilder>().As<IProjectFileDownloadUrlBuilder>().SingleInstance();
            // Chaining two As calls on one registration makes both referer resolver interfaces
            // resolve to the same single object, rather than one object per interface. Both
            // interfaces are written with their namespaces because they share a simple name.
            builder.RegisterType<HttpRefererHeaderResolver>().As<Domain.Projects.Files.IHttpRefererHeaderResolver>().As<Domain.Mods.Files.IHttpRefererHeaderResolver>().SingleInstance();
            builder.RegisterType<ProjectFileDeltaDiffRepository>().As<IProjectFileDeltaDiffRepository>().SingleInstance();
            builder.RegisterType<PlatformCapabilitiesService>().As<IPlatformCapabilitiesService>().SingleInstance();
            builder.RegisterType<DiscordRPCService>().As<IDiscordRPCService>().SingleInstance();
            builder.RegisterType<ProjectMapper>().As<IProjectMapper>().SingleInstance();
            // The interface is IFingerprintsMapper, with a plural, while the class is
            // FingerprintMapper, so search by the interface name to find the code that receives
            // it.
            builder.RegisterType<FingerprintMapper>().As<IFingerprintsMapper>().SingleInstance();
            builder.RegisterType<ReusedDiskSizeService>().As<IReusedDiskSizeService>().SingleInstance();
            builder.RegisterType<DiskSizeRepository>().As<IDiskSizeRepository>().SingleInstance();
            builder.RegisterType<AppSchemeRegistrationService>().As<IAppSchemeRegistrationService>().SingleInstance();
            // Events get their own module, so their registrations live outside this list and are
            // loaded together with it.
            builder.RegisterModule<EventsModule>();
            // As with the referer resolver, the IFileSystemService reached through the usings and
            // the one in Dratavo.Common.IO are both served by one shared FileSystemService.
            builder.RegisterType<FileSystemService>().As<IFileSystemService>().As<Dratavo.Common.IO.IFileSystemService>().SingleInstance();
            builder.RegisterType<PathExService>().As<Dratavo.Domain.IO.IPathExService>().SingleInstance();
            builder.RegisterType<FileDownloadService>().As<IFileDownloadService>().SingleInstance();
            builder.RegisterType<FileUploadService>().As<IFileUploadService>().SingleInstance();
            builder.RegisterType<FileArchiveService>().As<IFileArchiveService>().SingleInstance();
            builder.RegisterType<FileHashService>().As<IFileHashService>().SingleInstance();
            builder.RegisterType<ImageConverterService>().As<IImageConverterService>().SingleInstance();
            builder.RegisterType<ProcessRunner>().As<IProcessRunner>().SingleInstance();
            builder.RegisterType<ProcessChecker>().As<IProcessChecker>().SingleInstance();
            builder.RegisterType<ProcessKiller>().As<IProcessKiller>().SingleInstance();
            // The concrete type name and the interface differ here. Code asks for
            // IProcessRepository and receives the running-process implementation.
            builder.RegisterType<RunningProcessRepository>().As<IProcessRepository>().SingleInstance();
            builder.RegisterType<OperationRepository>().As<IOperationRepository>().SingleInstance();
            builder.RegisterType<AnalyticsService>().As<IAnalyticsService>().SingleInstance();
            // The delta diff packager and tar service are registered beside DeltaDiffService but
            // as separate singletons. They are resolved independently of it.
            builder.RegisterType<DeltaDiffPackager>().As<IDeltaDiffPackager>().SingleInstance();
            builder.RegisterType<DeltaDiffTarService>().As<IDeltaDiffTarService>().SingleInstance();
            builder.RegisterType<InstallJournalMapper>().As<IInstallJournalMapper>().SingleInstance();
            // The journal mapper and the journal service are separate singletons, so any consumer
            // that takes IInstallJournalMapper, the service included, receives the one mapper
            // instance registered above.
            builder.RegisterType<InstallJournalService>().As<IInstallJournalService>().SingleInstance();
            builder.RegisterType<PlatformResolver>().As<IPlatformResolver>().SingleInstance();
            builder.RegisterType<EnvironmentService>().As<IEnvironmentService>().SingleInstance();
            builder.RegisterType<OperationRetryService>().As<IOperationRetryService>().SingleInstance();
            builder.RegisterType<SymbolicLinkService>().As<ISymbolicLinkService>().SingleInstance();
            // The Mod-based verification that the game prerequisites task asks for.
            builder.RegisterType<Mods.Files.Integrity.ModFileVerificationService>().As<Dratavo.Domain.Mods.Files.IModFileVerificationService>().SingleInstance();
        }
    }
}
