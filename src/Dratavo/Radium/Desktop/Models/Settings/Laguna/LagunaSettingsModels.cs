/*
 * Defines the option enums behind the settings models. They cover the release channel, what
 * closing the app does, the Minecraft launcher method, launcher visibility and preferred release,
 * notification preference, contact list expansion, toast category and toast position. Only
 * ReleaseType sets explicit values, 0 to 3, and they match the implicit numbering, so every enum
 * here has its first member at 0.
 */
using Dratavo.Common;
using Dratavo.Radium.Desktop.Models.Keybind;
using System.Reflection.Emit;

using Jint.Native;

namespace Dratavo.Radium.Desktop.Models.Settings.Laguna
{
	// ==========================================================

	public enum ReleaseType
	{
		/// <summary>
		/// These values are explicit, so reordering the lines keeps the stored numbers. In the
		/// enums below, reordering renumbers the members.
		/// </summary>
		Release = 0,
		Beta = 1,
		Alpha = 2,
		Debug = 3
	}

	// ----------------------------------------------------------

	public enum CloseDratavoOption
	{
		Taskbar,
		SystemTray,
		Close
	}

	// ----------------------------------------------------------

	public enum MinecraftLauncherMethod
	{
		UseNativeLauncher,
		UseJarLauncher
	}

	// ----------------------------------------------------------

	public enum MinecraftLauncherVisibilityOption
	{
		Close,
		Keep,
		Hide
	}

	// ----------------------------------------------------------

	public enum MinecraftPreferredReleaseOption
	{
		/// <summary>
		/// Uses the same three names and values as ReleaseType's first three members, 0 to 2, but
		/// is a separate type. Moving between the two needs a cast or a name lookup.
		/// </summary>
		Release,
		Beta,
		Alpha
	}

	// ----------------------------------------------------------

	public enum NotificationPreferenceValue
	{
		Enable,
		Favorites,
		Disable
	}

	// ----------------------------------------------------------

	public enum ContactListExpandOption
	{
		Automatic,
		AlwaysExpanded,
		AlwaysCollapsed
	}

	// ----------------------------------------------------------
    public enum ToastCategory
    {
        /// <summary>
        /// Members run from FriendMessage at 0 to Other at 6.
        /// </summary>
        FriendMessage,
        GroupMessage,
        GameStart,
        FriendRequest,
        FriendSuggestion,
        FriendOnline,
        Other,
    }
    // ----------------------------------------------------------

    public enum ToastPosition 
    {
        /// <summary>
        /// BottomRight is 0 and therefore the position of an unassigned ToastPosition.
        /// </summary>
        BottomRight, 
        BottomLeft,
        TopRight,
        TopLeft
    }

	// ==========================================================
}
