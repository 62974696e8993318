/*
 * Plain settable record of notification preferences: four on/off switches, a NotificationPosition
 * for toasts, a free-form ToastDisplay string and an array of per-category values. It runs no
 * logic and sets no defaults, so a new instance starts with every flag false and both references
 * null.
 */
namespace Dratavo.Radium.Desktop.Models.Settings.Migration;

using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Settings;
using System.Runtime.CompilerServices;

public class NotificationSettingsInfo : IDesktopAdapterModel
{
    public bool HideToastsWhileInGame { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public bool ToastNotifications { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public bool MuteNotificationSoundsWhileInGame { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public bool NotificationSounds { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public NotificationPosition ToastPosition { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public string ToastDisplay { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    /// <summary>
    /// May be null or empty; no order is kept and duplicate categories are not removed, so readers
    /// must handle every case.
    /// </summary>
    public NotificationSettingCategoryInfo[] Categories { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
