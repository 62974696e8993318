/*
 * Event data with one string, Version, as an EventArgs subclass marked IDesktopAdapterModel; no
 * format check is made.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class LastClientVersionUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public string Version { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
