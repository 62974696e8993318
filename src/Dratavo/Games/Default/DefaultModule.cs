using Autofac;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Games.Default.Specifications;

namespace Dratavo.Games.Default {
    /// <summary>
    /// Module that contains all the required dependencies for the non-Minecraft game specification
    /// logic to work correctly in the application.
    /// </summary>
    public class DefaultModule : Module {
        protected override void Load(ContainerBuilder builder) {
            // Registered only under the interface, so consumers must resolve it as
            // IConcreteGameSpecificationsService; SingleInstance makes them share one instance.
            builder.RegisterType<GameSpecificationsService>()
                .As<IConcreteGameSpecificationsService>()
                .SingleInstance();
        }
    }

}
