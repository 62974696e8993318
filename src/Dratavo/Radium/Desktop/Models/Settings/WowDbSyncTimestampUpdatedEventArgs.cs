/*
 * Event data with one DateTime, Timestamp; its Kind is neither checked nor converted here.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class WowDbSyncTimestampUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public DateTime Timestamp { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
