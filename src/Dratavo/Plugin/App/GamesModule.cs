/*
 * Autofac module that gathers game support in one place: loading it registers the core, UE4SS,
 * four per-game and catalog modules, then passes the builder to
 * GenericGames.RegisterConfiguredGames.
 */
using Autofac;
using Dratavo.Games.Core;
using Dratavo.Games.Hytale;
using Dratavo.Games.Modloader.Ue4ss;
using Dratavo.Games.Sims4;
using Dratavo.Games.StardewValley;
using Dratavo.Games.Wow;
using Dratavo.Games.Generic;

namespace Dratavo.Plugin.App
{
    internal class GamesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<CoreModule>();
            builder.RegisterModule<Ue4ssModule>();
            builder.RegisterModule<WowModule>();
            builder.RegisterModule<Sims4Module>();
            builder.RegisterModule<HytaleModule>();
            builder.RegisterModule<StardewValleyModule>();
            builder.RegisterModule<Dratavo.Games.Catalog.CatalogModule>();
            // Runs after all the fixed modules, so the generic games are registered last.
            GenericGames.RegisterConfiguredGames(builder);
        }
    }
}
