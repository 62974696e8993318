/*
 * Describes a notification about a game that appears both as a toast and in the notification list;
 * it is not removed when its toast times out, and its ID is whatever ToString returns.
 */
using Dratavo.AddOns;
using Dratavo.Common;
using Dratavo.Radium.Notifications;
using System;

namespace Dratavo.Radium.Overlay {
    public class HookFailureNotification : BaseNotification {
        [MirroredProperty]
        public Game Game { get; private set; }

        public override String DataType { get { return typeof(HookFailureNotification).Name; } }
        public override String ID       { get { return ToString(); } }

        public override NotificationCategory Category { get { return NotificationCategory.Toast | NotificationCategory.NotificationList; } }
        public override Boolean RemoveOnTimeout        { get { return false; } }
        public override Int32 ToastTimeout             { get { return 15; } }

        /// <summary>
        /// Game is only set here, since its setter is private.
        /// </summary>
        public HookFailureNotification(Game game) {
            Game = game;
        }
    }
}
