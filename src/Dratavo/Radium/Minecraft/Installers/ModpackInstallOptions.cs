/*
 * Install options that combine as bit flags: None is 0 and Update is 1.
 */
using System;

namespace Dratavo.Radium.Minecraft.Installers
{
    [Flags]
    public enum ModpackInstallOptions
    {
        None = 0,
        Update = 1
    }
}
