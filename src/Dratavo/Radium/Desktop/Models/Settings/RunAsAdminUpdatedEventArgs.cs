/*
 * Event data with one boolean, RunAsAdmin, as an EventArgs subclass marked IDesktopAdapterModel.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class RunAsAdminUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public bool RunAsAdmin { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
