/*
 * Event data holding the startup argument array as given; the array may be null or empty.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class PreviousStartupArgsUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public string[] PreviousStartupArgs { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
