/*
 * Event data with one boolean, IsEnabled, as an EventArgs subclass marked IDesktopAdapterModel.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class WowDbSyncEnabledUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public bool IsEnabled { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
