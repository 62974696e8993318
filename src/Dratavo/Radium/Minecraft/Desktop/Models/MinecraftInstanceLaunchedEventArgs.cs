/*
 * Signals an instance launch and carries no data beyond EventArgs.
 */
using Dratavo.Radium.Desktop.Framework;
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    public class MinecraftInstanceLaunchedEventArgs : EventArgs, IDesktopAdapterModel
    {

    }
}
