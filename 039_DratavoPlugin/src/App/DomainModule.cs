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
        // Each service is a single shared instance for the container's lifetime, so any state it
        // holds is shared by all consumers.
        builder.RegisterType<GamePrerequisitesService>().As<IGamePrerequisitesService>().SingleInstance();
        builder.RegisterType<ProjectPrerequisitesService>().As<IProjectPrerequisitesService>().SingleInstance();
        builder.RegisterType<GameSpecificationsService>().As<IGameSpecificationsService>().SingleInstance();
        builder.RegisterType<PostProjectActionsService>().As<IPostProjectActionsService>().SingleInstance();
    }
}
