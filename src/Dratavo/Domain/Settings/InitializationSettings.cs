/*
 * Root settings object combining global, mod, Minecraft and per-game settings; all four are
 * settable and stay null until assigned.
 */
namespace Dratavo.Domain.Settings
{
    using System.Collections.Generic;

    using Dratavo.Domain.Settings.Global;
    using Dratavo.Domain.Settings.Minecraft;

    public class InitializationSettings
    {
        public GlobalSettings Global { get; set; }

        public ModSettings Addons { get; set; }

        public MinecraftSettings Minecraft { get; set; }

        public IEnumerable<GameSettings> Games { get; set; }
    }
}
