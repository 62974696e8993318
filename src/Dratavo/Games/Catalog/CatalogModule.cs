/*
 * Registers every game listed in SupportedGames with the Autofac container when Autofac loads this
 * module, handing each game's GenericGameOptions to GenericGames.Register one at a time.
 */
using System.Collections.Generic;
using Autofac;
using Dratavo.Games.Generic;

namespace Dratavo.Games.Catalog
{
    public class CatalogModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            foreach (GenericGameOptions option in SupportedGames.All) {
                GenericGames.Register(builder, option);
            }
        }
    }

    internal static class SupportedGames
    {
        /// <summary>
        /// Registration follows this array's order, with one GenericGames.Register call per entry.
        /// </summary>
        internal static readonly IReadOnlyCollection<GenericGameOptions> All = new[] {
            Games.Solarpunk.Game.Options,
            Games.Windrose.Game.Options,
            Games.Subnautica2.Game.Options,
            Games.Palworld.Game.Options,
            Games.TheBloodOfDawnwalker.Game.Options,
            Games.RSDragonwilds.Game.Options,
        };
    }
}
