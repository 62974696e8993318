/*
 * Pairs one ToastCategory with a NotificationSettingValue; NotificationSettingsInfo.Categories
 * holds an array of these, and nothing here stops two entries sharing one category.
 */
namespace Dratavo.Radium.Desktop.Models.Settings.Migration;

using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Settings;
using System.Runtime.CompilerServices;

public class NotificationSettingCategoryInfo : IDesktopAdapterModel
{
    public ToastCategory Category { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public NotificationSettingValue Value { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
}
