/*
 * Encodes notification targets as bit flags so that one value can name several targets; for
 * example, Toast | Taskbar is 1 | 4 = 5.
 */
using System;

namespace Dratavo.Radium.Notifications
{
	[Flags]
	public enum NotificationCategory
	{
		Toast = 1, //1
		Overlay = 2, //10
		Taskbar = 4, //100
		NotificationList = 8, //1000
		FriendsToast = 16 //10000
	}
}
