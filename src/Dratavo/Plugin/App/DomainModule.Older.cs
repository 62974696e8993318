/*
 * Registers seven domain services with an Autofac container, each under its interface as a single
 * shared instance, so every consumer resolving one of these interfaces gets the same object.
 */
using Autofac;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Export;
using Dratavo.Domain.Projects.Processing;
using Dratavo.Domain.Services;
using Dratavo.Domain.Services.Operation;
using Dratavo.Domain.Services.Projects;
using Dratavo.Domain.Settings;

namespace Dratavo.Plugin.App
{
	public class DomainModule : Module
	{
		/// <summary>
		/// Autofac calls this once when the module is added to a ContainerBuilder. Each interface
		/// here is registered once; a later registration of the same interface would become the
		/// default.
		/// </summary>
		protected override void Load(ContainerBuilder builder)
		{
			// SingleInstance keeps one object for the container's lifetime, so any state these
			// services hold is shared by all callers.
			builder.RegisterType<ProjectPrerequisitesService>().As<IProjectPrerequisitesService>().SingleInstance();
			builder.RegisterType<GameSpecificationsService>().As<IGameSpecificationsService>().SingleInstance();
			builder.RegisterType<ProjectInstallOperationHooks>().As<IProjectInstallOperationHooks>().SingleInstance();
			builder.RegisterType<CancellationService>().As<ICancellationService>().SingleInstance();
			builder.RegisterType<SettingsRepository>().As<ISettingsRepository>().SingleInstance();
			builder.RegisterType<ExtraOverrideFilesService>().As<IExtraOverrideFilesService>().SingleInstance();
			builder.RegisterType<InstalledProjectEventProcessor>().As<IInstalledProjectEventProcessor>().SingleInstance();
		}
	}
}
