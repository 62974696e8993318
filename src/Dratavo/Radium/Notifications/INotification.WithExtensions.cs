using System;

namespace Dratavo.Radium.Notifications
{
    public interface INotification
    {
        /// <summary>
        /// A string representing the type of notification.
        /// </summary>
        string DataType { get; }

        /// <summary>
        /// Unique id of the notification
        /// </summary>
        string ID { get; }

	    /// <summary>
	    /// Notification Category
	    /// </summary>
	    NotificationCategory Category { get; }

        /// <summary>
        /// When opted in to using automatic toast notifications, when we should toast the notification.
        /// </summary>
        DateTime ToastBeginTime { get; set; }

        /// <summary>
        /// When opted in to using automatic toast notifications, how long to show the toast notification.
        /// Time is in seconds. Default is 5.
        /// </summary>
        int ToastTimeout { get; }

        /// <summary>
        /// When opted in to using automatic toast notifications, how long to wait between this notification and the
        /// next one being displayed. Default is 0.
        /// </summary>
        TimeSpan ToastCooldown { get; }

        /// <summary>
        /// When opted in to using automatic toast notifications,
        /// specifies the last time this notification or any watching the same 'Object' toasted.
        /// DateTime.MinValue is assumed if not specified. Be sure to set this when you use
        /// notification.LastToast if that's to matter!
        /// </summary>
        DateTime LastToast { get; set; }

        /// <summary>
        /// When opted in to using short-term enough automatic toast notifications,
        /// specifies how long to extend the notification's streak for this cooldown.
        /// </summary>
        TimeSpan LastToastCooldown { get; }

        /// <summary>
        /// Indicates whether this new notification should be muted after the last toast cooldown
        /// has expired and before being added to the NotificationManager.
        /// </summary>
        bool ShouldMute { get; }

        /// <summary>
        /// Whether this notification has been handled. If this property is true, the notification should be removed.
        /// </summary>
        bool Handled { get; set; }

        /// <summary>
        /// Whether this notification has a toast notification.
        /// </summary>
        bool ShowToast { get; }

        /// <summary>
        /// Whether this notification should be removed after a timeout.
        /// </summary>
        bool RemoveOnTimeout { get; }

        /// <summary>
        /// Whether this notification should be respected by DND mode. If so, the notification will not pop over DND.
        /// </summary>
        bool IsSuppressible { get; }

        /// <summary>
        /// Whether this notification is sticky, and should never be removed until handled by the user;
        /// </summary>
        bool IsSticky { get; }

		/// <summary>
		/// Default notification sound name
		/// </summary>
		string SoundName { get; }

	    /// <summary>
	    /// Toast / Tray notification priority
	    /// </summary>
		NotificationPriority Priority { get; }

        /// <summary>
        /// Indicates what type of notification this is, used for debugging
        /// </summary>
        string NotificationType { get; }

		/// <summary>
		/// Called when a notification is removed, regardless of if the user saw the notification or not
		/// </summary>
		void OnRemoved();
    }

    public static class INotificationExtensions
    {
        public static TimeSpan Elapsed(this INotification notification)
        {
            return DateTime.UtcNow - notification.ToastBeginTime;
        }

        public static bool HasExpired(this INotification notification)
        {
            if (notification.ToastTimeout > 0)
            {
                return notification.Elapsed().TotalSeconds >= notification.ToastTimeout;
            }
            return false;
        }
    }
}
