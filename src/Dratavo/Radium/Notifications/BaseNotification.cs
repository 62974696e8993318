using System;
using Dratavo.Common;
using Dratavo.Common.Base;

namespace Dratavo.Radium.Notifications
{
    public abstract class BaseNotification : BaseClass, INotification
    {
        bool m_Handled;

        /// <summary>
        /// A string representing the type of notification.
        /// </summary>
        [MirroredProperty]
        public abstract string DataType { get; }

        /// <summary>
        /// Unique id of the notification
        /// </summary>
        public abstract string ID { get; }

		/// <summary>
		/// Notification Category
		/// </summary>
		public abstract NotificationCategory Category { get; }

        /// <summary>
        /// Whether this notification should be removed after a timeout.
        /// </summary>
        public abstract bool RemoveOnTimeout { get; }

        public bool Handled
        {
            get { return m_Handled; }
            set { m_Handled = value; }
        }

        /// <summary>
        /// When opted in to using automatic toast notifications, when we should toast the notification.
        /// </summary>
        public DateTime ToastBeginTime { get; set; }

        /// <summary>
        /// When opted in to using automatic toast notifications, how long to show the toast notification.
        /// Time is in seconds. Default is 5.
        /// </summary>
        public virtual int ToastTimeout { get { return 5; } }

        /// <summary>
        /// When opted in to using automatic toast notifications, how long to wait between this notification and the
        /// next one being displayed. Default is 0.
        /// </summary>
        public virtual TimeSpan ToastCooldown { get { return TimeSpan.Zero; } }

        /// <summary>
        /// Whether this notification should be respected by DND mode. If so, the notification will not pop over DND.
        /// </summary>
        public virtual bool IsSuppressible { get { return true; } }

		/// <summary>
		/// Default notification sound name
		/// </summary>
	    public virtual string SoundName { get { return "notice"; } }

		/// <summary>
		/// Toast / Tray notification priority
		/// </summary>
	    public virtual NotificationPriority Priority { get { return NotificationPriority.Normal; } }

        /// <summary>
        /// When opted in to using short-term enough automatic toast notifications,
        /// specifies the last time this notification or any watching the same 'Object' toasted.
        /// DateTime.MinValue is assumed if not specified. Be sure to set this when you use
        /// notification.LastToast if that's to matter!
        /// </summary>
        public virtual DateTime LastToast { get { return DateTime.MinValue; } set { } }

        /// <summary>
        /// When opted in to using short-term enough automatic toast notifications,
        /// specifies how long to extend the notification's streak for this cooldown.
        /// </summary>
        public virtual TimeSpan LastToastCooldown { get { return TimeSpan.FromSeconds(0); } }

        /// <summary>
        /// Indicates whether this new notification should be muted after the last toast cooldown
        /// has expired and before being added to the NotificationManager.
        /// </summary>
        public virtual bool ShouldMute { get { return false; } }

        /// <summary>
        /// Called when a notification is removed, regardless of if the user saw the notification or not
        /// </summary>
        public virtual void OnRemoved() { }

        public virtual bool ShowToast {  get { return true; } }

        public virtual bool IsSticky { get { return false; } }
        
        public string NotificationType => GetType().Name;
    }
}
