/*
 * Holds, as a singleton, the notifications the user has not yet handled, keyed by each
 * notification's ID. It also tracks whether the window is focused. RaiseWindowFocusChange is a
 * mirrored method that updates IsFocused and then raises WindowGotFocus or WindowLostFocus.
 */
using System;
using System.Linq.Expressions;
using System.Reflection.Emit;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.IPC;
using Dratavo.Common.Pipes;
using Dratavo.Common.Pipes.Exceptions;
using Dratavo.Common.Reflection;
using Dratavo.Logging;
using Dratavo.Radium.Collections;
using Logger = Dratavo.Logging.Logger;

namespace Dratavo.Radium.Notifications
{
    /// <summary>
    /// Singleton that manages a collection of notifications.
    /// </summary>
    public class NotificationManager : BaseSingleton<NotificationManager>
    {
        /// <summary>
        /// Keyed by INotification.ID, using the key selector built in the constructor.
        /// </summary>
        readonly KeyedItemObservableCollection<string, INotification> m_Notifications;

        /// <summary>
        /// This property holds a collection of notifications sent into the overlay application that the user has not yet handled.
        /// </summary>
        [MirroredProperty]
        public KeyedItemObservableCollection<string, INotification> Notifications => m_Notifications;

        public event EventHandler WindowGotFocus;
        public event EventHandler WindowLostFocus;

        bool m_IsFocused = true;
        public bool IsFocused
        {
            get { return m_IsFocused; }
            // The setter is private, so focus changes only through RaiseWindowFocusChange.
            private set { SetField(ref m_IsFocused, value); }
        }

        [MirroredMethod]
        public void RaiseWindowFocusChange(bool focused)
        {
            try
            {
                // IsFocused is set before either event fires, so handlers read the new value.
                IsFocused = focused;

                Console.WriteLine("IsFocused: " + focused.ToString());
                if (focused && WindowGotFocus != null)
                {
                    // Both events are raised with a null sender and null args, so handlers must
                    // not rely on either.
                    WindowGotFocus(null, null);
                }

                if (!focused && WindowLostFocus != null)
                {
                    WindowLostFocus(null, null);
                }
            }
            catch (Exception exception)
            {
                // An exception from a handler is logged here and does not reach the caller.
                Logger.Error(exception);
            }
        }

        public NotificationManager()
        {
            // the line below is here to keep the next line readable.
            var parameter = Expression.Parameter(typeof(INotification), "notification");

            // The key selector is handed over as an expression tree for n => n.ID. The tree is
            // built by hand from the ID property getter, which is found by reflection.
            m_Notifications = new KeyedItemObservableCollection<string, INotification>(
                // (INotification n) => n.ID;
                Expression.Lambda<Func<INotification, string>>(
                    Expression.Property(
                        parameter,
                        typeof(INotification).GetMethod("get_ID", new Type[] { })),
                    parameter)
                );
        }
    }
}
