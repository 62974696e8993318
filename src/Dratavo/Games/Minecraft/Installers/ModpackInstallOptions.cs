/*
 * Flags enum where None is 0 and Update is 1, so Update is the only bit that can be set.
 */
using System;

namespace Dratavo.Games.Minecraft.Installers
{
    [Flags]
    public enum ModpackInstallOptions
    {
        None,
        Update,
    }
}
