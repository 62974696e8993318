/*
 * Event data with one string, Identifier, as an EventArgs subclass marked IDesktopAdapterModel;
 * nothing checks or limits its value.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class IncompatibilityAlertHistoryUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public string Identifier { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
