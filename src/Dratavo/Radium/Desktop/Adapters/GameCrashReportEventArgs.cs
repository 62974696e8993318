using Dratavo.Radium.Overlay.Hooking;
using System;

namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// Carries a crash report from the overlay to subscribers: the stored process details plus the
    /// text the user entered.
    /// </summary>
    public class GameCrashReportEventArgs : EventArgs
    {
        #region Private Variables

        private ProcessEventArgs args;
        private string description;

        #endregion

        #region Public Properties

        /// <summary>
        /// Holds all details about the process that crashed.
        /// </summary>
        public ProcessEventArgs Args
        {
            // Same instance stored by RaiseGameCrash and looked up by report id, not a copy made
            // for this event.
            get { return args; }
            private set { args = value; }
        }

        /// <summary>
        /// Description the submitting user provided as to what it was doing when it crashed.
        /// </summary>
        public string Description
        {
            get { return description; }
            private set { description = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Contructor.
        /// </summary>
        /// <param name="args">Arguments about the process that crashed.</param>
        /// <param name="description">User supplied description of what it was doing at the time of the crash.</param>
        public GameCrashReportEventArgs( ProcessEventArgs args, string description )
        {
            // Setters are private, so both values are fixed once the event is built; neither
            // argument is checked for null.
            Args = args;
            Description = description;
        }

        #endregion
    }
}
