/*
 * Event data with one string, Locale, as an EventArgs subclass marked IDesktopAdapterModel; any
 * string is accepted.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class LocaleUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public string Locale { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
