/*
 * Event data with one integer, ReleaseType, as an EventArgs subclass; no range is enforced on it.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class ReleaseTypeUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public int ReleaseType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
