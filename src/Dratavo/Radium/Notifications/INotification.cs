using System;
using System.ComponentModel;

using Dratavo.Common;

namespace Dratavo.Radium.Notifications
{
	// ==================================================

	public interface INotification : INotifyPropertyChanged
	{
		[MirroredProperty]
		NotificationCategory Category { get; }
		string SoundName { get; }
		bool Handled { get; set; }
        
		//Required to avoid flooding the user with toast messages.
		[MirroredProperty]
		string ID { get; }
		[MirroredProperty]
		DateTime ToastBeginTime { get; set; }
		/// <summary>
		/// ToastTimeout and the cooldowns together control how often a toast can show.
		/// </summary>
		int ToastTimeout { get; }
		TimeSpan ToastCooldown { get; }
		DateTime LastToast { get; set; }
		TimeSpan LastToastCooldown { get; }
		bool ShowToast { get; }
		bool ShouldMute { get; }

		//Notifies if the notification is able to be suppressed
		bool IsSuppressible { get; }
		bool IsSticky { get; }
        NotificationPriority Priority { get; }
        bool RemoveOnTimeout { get; }
		void OnRemoved();
	}

	// ==================================================
}
