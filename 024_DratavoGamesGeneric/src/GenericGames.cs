using System;
using Autofac;
using Dratavo.Domain.Games;
using Dratavo.Radium.Games;

namespace Dratavo.Games.Generic {
    /// <summary>
    /// Registration for the generic game environment.
    /// <para>
    /// One environment serves every game with a manifest, so there is
    /// nothing to register per game.
    /// </para>
    /// </summary>
    public static class GenericGames {
        public static void RegisterConfiguredGames(ContainerBuilder builder) {
            if (builder == null) throw new ArgumentNullException(nameof(builder));

            // One shared instance serves both interfaces, so Forget on one is seen through the
            // other and the cache lives for the life of the container.
            builder.RegisterType<ConfiguredGames>()
                   .As<IConfiguredGames>()
                   .As<IConfiguredGameInstanceAdapters>()
                   .SingleInstance();
        }
    }
}
