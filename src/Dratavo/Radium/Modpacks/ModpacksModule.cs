/*
 * Registers the modpack feature's factories, services and tasks with an Autofac container builder.
 * Singleton registrations share one instance for the container's life, while the task types,
 * registered without As, are resolved by their concrete type and built fresh each time.
 */
using Autofac;
using Dratavo.Radium.Modpacks.Delete;
using Dratavo.Radium.Modpacks.Export;
using Dratavo.Radium.Modpacks.Import;
using Dratavo.Radium.Modpacks.InstallTasks;
using Dratavo.Domain.Modpacks;

namespace Dratavo.Radium.Modpacks
{
  /// <summary>
  /// Autofac module for Modpacks
  /// </summary>
  internal class ModpacksModule : Module
  {
    /// <summary>
    /// Autofac calls this when the module is added to a container builder.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
      // Factories and services are shared singletons.
      builder.RegisterType<ModpackTaskFactory>().As<IModpackTaskFactory>().SingleInstance();
      builder.RegisterType<LaunchModpackTaskFactory>().As<ILaunchModpackTaskFactory>().SingleInstance();
      builder.RegisterType<ChangeProjectActiveStateTaskFactory>().As<IChangeProjectActiveStateTaskFactory>().SingleInstance();
      // Tasks get a new instance per resolve, since each carries its own run state.
      builder.RegisterType<DeleteModpackInstallTask>();
      builder.RegisterType<InstallProjectsToModpackTask>();
      // Resolving the concrete type is what lets Autofac supply LaunchModpackTask.Factory, filling
      // the rest of its constructor from these registrations.
      builder.RegisterType<LaunchModpackTask>();
      builder.RegisterType<ChangeProjectActiveStateTask>();
      builder.RegisterType<ExportModpackTask>();
      builder.RegisterType<ImportModpackTask>();
      builder.RegisterType<InstallModpackTask>();
      // Registrations from here on are again singletons, even though they follow the task group.
      builder.RegisterType<ExportStrategy>().As<IExportStrategy>().SingleInstance();
      builder.RegisterType<ModlistHtmlGenerator>().As<IModlistHtmlGenerator>().SingleInstance();
      builder.RegisterType<ExtraOverrideFilesService>().As<IExtraOverrideFilesService>().SingleInstance();
      builder.RegisterType<ModpacksImportService>().As<IModpacksImportService>().SingleInstance();
      builder.RegisterType<GenericModpacksImportService>().As<IConcreteModpacksImportService>().SingleInstance();
      builder.RegisterType<Domain.Modpacks.Export.ModpacksExportService>().As<Domain.Modpacks.Export.IModpacksExportService>().SingleInstance();
      builder.RegisterType<ModpacksDeletionService>().As<IModpacksDeletionService>().SingleInstance();

      // ProjectInstallService picks its install task manager once in its constructor, so as a
      // singleton every install it queues goes through that one manager.
      builder.RegisterType<ProjectInstallService>().As<IProjectInstallService>().SingleInstance();
      builder.RegisterType<ProjectStatusService>().As<IProjectStatusService>().SingleInstance();

      // Shared because it keeps no per-call state beyond its injected dependencies.
      builder.RegisterType<ModpackPropertiesService>().As<IModpackPropertiesService>().SingleInstance();
    }
  }
}
