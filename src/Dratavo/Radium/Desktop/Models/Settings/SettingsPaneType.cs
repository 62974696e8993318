/*
 * Members take implicit values from 0 in declaration order, so inserting one shifts every later
 * value.
 */
namespace Dratavo.Radium.Desktop.Models.Settings
{
    public enum SettingsPaneType
    {
        General,
        Account,
        AccountSync,
        AudioVideo,
        FriendSync,
        Notifications,
        Keybinds,
        InGame,
        Minecraft,
        Addons,
        Privacy,
        StreamerMode,
    }
}
