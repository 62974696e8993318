using Autofac;

namespace Dratavo.Radium.Games.Adapters.StardewValley
{
    /// <summary>
    /// Autofac module that registers the Stardew Valley services.
    /// </summary>
    internal class StardewModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One shared detector instance serves every launch, which works because it keeps no
            // per-call state beyond its injected services.
            builder.RegisterType<StardewVallyPrerequisiteDetector>()
                .As<Domain.Games.Prerequisites.IGamePrerequisiteDetector>()
                .SingleInstance();
        }
    }
}
