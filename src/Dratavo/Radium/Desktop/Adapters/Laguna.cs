using System;
using System.Collections.Generic;
using System.Text;
using Dratavo.Logging;

namespace Dratavo.Radium.Desktop.Adapters
{
    using Dratavo.Radium.Desktop.Framework;

    /// <summary>
    /// Exception containing an error that happened on Laguna's end.
    /// </summary>
    public class LagunaException : Exception
    {
        /// <summary>
        /// Only a message is carried, with no inner exception.
        /// </summary>
        public LagunaException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// Event arguments containing an event to be passed to the desktop client.
    /// </summary>
    public class UsageProfileEventArgs : EventArgs
    {
        /// <summary>
        /// The current version of the client.
        /// </summary>
        public string ClientVersion { get; set; }

        /// <summary>
        /// The operating system the user is using.
        /// </summary>
        public string OperatingSystemVersion { get; set; }

        /// <summary>
        /// The build number of the currently running operating system.
        /// </summary>
        public string OperatingSystemBuild { get; set; }

        /// <summary>
        /// The current height of the window.
        /// </summary>
        public double MainWindowHeight { get; set; }

        /// <summary>
        /// The current width of the main window.
        /// </summary>
        public double MainWindowWidth { get; set; }

        /// <summary>
        /// The user's default game.
        /// </summary>
        public int DefaultGameID { get; set; }

        /// <summary>
        /// The user's referral code.
        /// </summary>
        public string ReferralCode { get; set; }

        /// <summary>
        /// Whether or not the client is running software rendered.
        /// </summary>
        public bool SoftwareRendering { get; set; }

        /// <summary>
        /// Contains the current version of the .NET framework.
        /// </summary>
        public float DotNetVersion { get; set; }
    }


    /// <summary>
    /// Event arguments containing an event to be passed to the desktop client.
    /// </summary>
    public class CrashReportFoundArgs : EventArgs, IDesktopAdapterModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CrashReportFoundArgs" /> class.
        /// </summary>
        public CrashReportFoundArgs(Dratavo.Radium.Desktop.Models.Reporting.CrashDetails[] reports)
        {
            // The array is stored as passed and is not copied, so later changes made by the caller
            // show through.
            this.Reports = reports;
        }
        public Dratavo.Radium.Desktop.Models.Reporting.CrashDetails[] Reports { get; set; }
    }

    /// <summary>
    /// Event arguments containing an event to be passed to the desktop client.
    /// </summary>
    public class ErrorLoggedArgs : EventArgs, IDesktopAdapterModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorLoggedArgs" /> class.
        /// </summary>
        public ErrorLoggedArgs( LogFileEntry entry )
        {
            // Any failure while reading the entry is caught, so building these arguments never
            // throws back into the logging path.
            try
            {
                this.Message = entry.Message;
                // MemoryUsage holds kilobytes, copied from entry.MemoryKB.
                this.MemoryUsage = entry.MemoryKB;
                this.Source = entry.Source;
                this.ThreadID = entry.ThreadID;
                // The timestamp is converted to a Unix-based number by DateTimeEx.ToUnix.
                this.TimeUTC = DateTimeEx.ToUnix( entry.Timestamp );

                // One builder serves both traces. It is cleared after each use so that ErrorStack
                // does not start with the StackTrace lines.
                var builder = new StringBuilder();
                // When the entry has no stack trace, StackTrace stays null rather than becoming an
                // empty string.
                if ( entry.StackTrace != null )
                {
                    foreach ( var t in entry.StackTrace )
                    {
                        // Each frame is written on its own line, and the last one also ends with a
                        // newline.
                        builder.AppendLine( t );
                    }

                    StackTrace = builder.ToString();
                    builder.Clear();
                }

                // Without an Error, ErrorType, ErrorMessge and ErrorStack all stay null.
                if ( entry.Error != null )
                {
                    ErrorType = entry.Error.Type;
                    ErrorMessge = entry.Error.Message;

                    foreach ( var t in entry.Error.Stack )
                    {
                        builder.AppendLine( t );
                    }

                    ErrorStack = builder.ToString();
                    builder.Clear();
                }
            }
            catch ( Exception )
            {
                // The note is written onto the source entry. Properties of this object set before
                // the failure keep their values, and the rest stay at their defaults.
                entry.Message = "Failed to collect error entry to submit to error reporting.";
            }
        }

        /// <summary>
        /// Error message
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Memory Usage in Kilobytes
        /// </summary>
        public float MemoryUsage { get; set; }
        /// <summary>
        /// Source of the error origin.
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// Stacktrace of the error.
        /// </summary>
        public string StackTrace { get; set; }
        /// <summary>
        /// ThreadID of the thread that raised the error.
        /// </summary>
        public int ThreadID { get; set; }
        /// <summary>
        /// Timestamp of the error, in UTC format.
        /// </summary>
        public double TimeUTC { get; set; }
        /// <summary>
        /// The type of the error that was logged.
        /// </summary>
        public string ErrorType { get; set; }
        /// <summary>
        /// The error message logged with the error.
        /// </summary>
        public string ErrorMessge { get; set; }
        /// <summary>
        /// The stack trace for the error that was logged.
        /// </summary>
        public string ErrorStack { get; set; }
    }

    /// <summary>
    /// Event arguments containing an event to be passed to the desktop client.
    /// </summary>
    public class AddonReportEventArgs : EventArgs, IDesktopAdapterModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddonReportEventArgs" /> class.
        /// </summary>
        public AddonReportEventArgs(int addonID, int categoryID, int parentCategoryID, int rootCategoryID, int fileID, int gameID, Dratavo.Radium.Desktop.Models.Addons.AddonInstancesChangedReason changeReason)
        {
            // All seven values are assigned. The order of assignment differs from the parameter
            // order but has no effect.
            AddonID = addonID;
            CategoryID = categoryID;
            FileID = fileID;
            GameID = gameID;
            ChangeReason = changeReason;
            ParentCategoryID = parentCategoryID;
            RootCategoryID = rootCategoryID;
        }

        /// <summary>
        /// Gets or sets the AddonID.
        /// </summary>
        /// <value>
        /// The AddonID.
        /// </value>
        public int AddonID { get; set; }

        /// <summary>
        /// Gets or sets the CategoryID.
        /// </summary>
        /// <value>
        /// The CategoryID.
        /// </value>
        public int CategoryID { get; set; }

        /// <summary>
        /// Gets or sets the ParentCategoryID.
        /// </summary>
        /// <value>
        /// The ParentCategoryID.
        /// </value>
        public int ParentCategoryID { get; set; }

        /// <summary>
        /// Gets or sets the RootCategoryID.
        /// </summary>
        /// <value>
        /// The RootCategoryID.
        /// </value>
        public int RootCategoryID { get; set; }

        /// <summary>
        /// Gets or sets the FileID.
        /// </summary>
        /// <value>
        /// The FileID.
        /// </value>
        public int FileID { get; set; }

        /// <summary>
        /// Gets or sets the GameID.
        /// </summary>
        /// <value>
        /// The GameID.
        /// </value>
        public int GameID { get; set; }

        /// <summary>
        /// Gets or sets the reason for the change in the addon installations.
        /// </summary>
        /// <value>
        /// The reason for the change.
        /// </value>
        public Dratavo.Radium.Desktop.Models.Addons.AddonInstancesChangedReason ChangeReason { get; set; }
    }
}
