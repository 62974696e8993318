using Autofac;
using Dratavo.Games.Core;

namespace Dratavo.Games.Modloader.Ue4ss;

/// <summary>
/// The UE4SS services that every UE4SS game's prerequisites and install hooks share.
/// </summary>
public class Ue4ssModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // One queue, so installs and mods.txt edits of all games run one after another.
        builder.RegisterType<UE4SSSerialExecutionQueue>().As<IUE4SSSerialExecutionQueue>().SingleInstance();
        builder.RegisterType<UE4SSManagementService>().As<IUE4SSManagementService>().SingleInstance();
    }
}
