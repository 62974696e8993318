namespace Dratavo.Radium.Notifications
{
    public class SslFailureNotification : BaseNotification
    {
        /// <summary>
        /// A string representing the type of notification.
        /// </summary>
        public override string DataType => typeof(SslFailureNotification).Name;

        /// <summary>
        /// Unique id of the notification
        /// </summary>
        public override string ID => this.ToString();

	    /// <summary>
	    /// Notification category
	    /// </summary>
	    public override NotificationCategory Category => NotificationCategory.NotificationList;

        public override bool RemoveOnTimeout => false;
    }
}
