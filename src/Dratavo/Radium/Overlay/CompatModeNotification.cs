/*
 * A notification that carries one Game and appears both as a toast and in the notification list.
 * Because RemoveOnTimeout is false, it stays in the list after its toast timeout of 15 ends.
 */
using Dratavo.Common;
using Dratavo.Radium.Preferences;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.Notifications;
using Dratavo.AddOns;

namespace Dratavo.Radium.Overlay
{
    public class CompatModeNotification : BaseNotification
    {
        [MirroredProperty]
        public Game Game { get; private set; }

        /// <summary>
        /// Game is set only here, and the private setter keeps it fixed after construction.
        /// </summary>
        public CompatModeNotification(Game game)
        {
            Game = game;
        }

        public override string DataType
        {
            // The data type tag is taken from the class name through typeof, so it follows the
            // type's name.
            get { return typeof(CompatModeNotification).Name; }
        }

        public override string ID
        {
            get { return this.ToString(); }
        }

        public override NotificationCategory Category
        {
            get { return NotificationCategory.Toast | NotificationCategory.NotificationList; }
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
