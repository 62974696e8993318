using Autofac;

using Dratavo.Domain.Games.Installation;
using Dratavo.Domain.Games.Prerequisites;
using Dratavo.Domain.Games.Specifications;

namespace Dratavo.Plugin.App;

/// <summary>
/// Registers domain game services with Autofac.
/// </summary>
internal class DomainModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // The domain services module registers the rest of the domain services (Dratavo.Domain.Services); the lines
        // below come after it, so theirs win where both register a service.
        builder.RegisterModule<Dratavo.Domain.Services.DomainModule>();

        // Each service is a single shared instance for the container's lifetime, so any state it
        // holds is shared by all consumers.
        builder.RegisterType<GamePrerequisitesService>().As<IGamePrerequisitesService>().SingleInstance();
        builder.RegisterType<ProjectPrerequisitesService>().As<IProjectPrerequisitesService>().SingleInstance();
        builder.RegisterType<GameSpecificationsService>().As<IGameSpecificationsService>().SingleInstance();
        builder.RegisterType<PostProjectActionsService>().As<IPostProjectActionsService>().SingleInstance();
    }
}
