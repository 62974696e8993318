/*
 * Registers this game's services with Autofac, each as a single shared instance. Most are
 * registered under the game-specific interfaces that other code resolves per game, and the two
 * export types are registered by namespace-qualified names. The specifications service is
 * registered as an already built instance, bound to this game's id and its GameSpecifications.
 */
using Autofac;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Modpacks.Launch;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Games.Core.Specifications;
using Dratavo.Games.StardewValley.Install;
using Dratavo.Games.StardewValley.Modpack;
using Dratavo.Games.StardewValley.Prerequisites;
using Dratavo.Games.StardewValley.Specifications;
using ProjectPrerequisitesService = Dratavo.Games.StardewValley.Prerequisites.ProjectPrerequisitesService;
using GameSpecificationsService = Dratavo.Games.Core.Specifications.GameSpecificationsService;

namespace Dratavo.Games.StardewValley
{
    public class StardewValleyModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ProjectPrerequisitesService depends on the detector, queue and installer registered
            // below. Autofac resolves them when the service is built, so the order of
            // registrations does not matter.
            builder.RegisterType<ProjectPrerequisitesService>()
                   .As<IConcreteProjectPrerequisitesService>()
                   .SingleInstance();
            builder.RegisterType<Services.StardewValleyPrerequisitesService>()
                   .As<IConcreteGamePrerequisitesService>()
                   .SingleInstance();
            builder.RegisterType<ModpackLauncher>()
                   .As<IModpackLauncher>()
                   .SingleInstance();
            builder.RegisterType<ProjectEnabler>()
                   .As<IConcreteProjectEnabler>()
                   .SingleInstance();
            // Registered as its concrete type because ProjectPrerequisitesService needs
            // GetMissingPrerequisites; the game's detector is Dratavo.Radium's StardewVallyPrerequisiteDetector.
            builder.RegisterType<PrerequisiteDetector>()
                   .As<PrerequisiteDetector>()
                   .SingleInstance();
            // As a single instance, every InstallPrerequisites call enqueues on the same queue
            // object.
            builder.RegisterType<PrerequisitesSerialExecutionQueue>()
                   .As<IPrerequisitesSerialExecutionQueue>()
                   .SingleInstance();
            // RegisterInstance supplies one prebuilt object, so every resolve returns that same
            // service.
            builder.RegisterInstance(new GameSpecificationsService(Domain.Games.GameId.StardewValley, new GameSpecifications()))
                   .As<IConcreteGameSpecificationsService>()
                   .SingleInstance();
            builder.RegisterType<ProjectInstallOperationHooks>()
                   .As<IConcreteProjectInstallOperationHooks>()
                   .SingleInstance();
            builder.RegisterType<SmapiInstaller>()
                   .As<ISmapiInstaller>()
                   .SingleInstance();
            builder.RegisterType<Modpack.Export.ModpacksExportService>()
                   .As<Domain.Modpacks.Export.IConcreteModpacksExportService>()
                   .SingleInstance();
            builder.RegisterType<Export.ExportStrategy>()
                   .As<Radium.Modpacks.Export.IConcreteExportStrategy>()
                   .SingleInstance();
        }
    }
}
