/*
 * Defines a notification that goes into the notification list and stays there after its toast
 * times out, with its ToString text as its ID.
 */
using Dratavo.Radium.Notifications;

namespace Dratavo.Radium.Overlay
{
	public class GameIdentitiesNotification : BaseNotification
	{
		public override string DataType
		{
			// Renaming this class changes the DataType value.
			get { return typeof(GameIdentitiesNotification).Name; }
		}

		public override string ID
		{
			get { return ToString(); }
		}

		public override NotificationCategory Category
		{
			get { return NotificationCategory.NotificationList; }
		}

		public override bool RemoveOnTimeout
		{
			get { return false; }
		}

		public override int ToastTimeout
		{
			get { return 15; }
		}
	}
}
