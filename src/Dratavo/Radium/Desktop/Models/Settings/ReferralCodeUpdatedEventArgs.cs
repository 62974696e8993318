/*
 * Event data with one string, ReferralCode, as an EventArgs subclass marked IDesktopAdapterModel;
 * no value is checked.
 */
namespace Dratavo.Radium.Desktop.Models.Settings;

using Dratavo.Radium.Desktop.Framework;
using System;
using System.Runtime.CompilerServices;

public class ReferralCodeUpdatedEventArgs : EventArgs, IDesktopAdapterModel
{
    public string ReferralCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
