/*
 * Publishes application error notices through NotifyAppError. Initialize does nothing, so notices
 * go out only through RaiseNotifyAppError.
 */
using System;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Help;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class HelpAdapter : IHelpAdapter, IDesktopAdapter
    {
        #region public events
        public event EventHandler<NotifyAppErrorEventArgs> NotifyAppError;
        #endregion

        #region public methods
        public void Initialize()
        {
        }
        #endregion

        #region AppError

        /// <summary>
        /// Title and description default to null and are passed unchanged into the event args. With
        /// no subscribers, the notice is dropped.
        /// </summary>
        public void RaiseNotifyAppError(AppErrorType type, string title = null, string description = null)
        {
            var handler = NotifyAppError;
            if (handler != null)
            {
                handler(this, new NotifyAppErrorEventArgs(type, title, description));
            }
        }
        #endregion
    }
}
