using Newtonsoft.Json.Linq;
namespace Dratavo.Radium.Desktop.Adapters
{
    using Dratavo.Logging;
    using Dratavo.Radium.Desktop.Models;
    using Dratavo.Radium.Desktop.Models.Addons;
    using Dratavo.Radium.Desktop.Models.Applications;
    using Dratavo.Radium.Networking;
    using Dratavo.Radium.Settings;
    using Newtonsoft.Json;

    /// <summary>
    /// Custom LogWriter that submits error information to Laguna for processing later.
    /// </summary>
    public class ReportingLogWriter : ILogWriter
    {
        /// <summary>
        /// Writes the specified entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        public void Write(LogFileEntry entry)
        { // We are only interested in ERROR or FATAL messages
            // Only Error and Fatal entries are forwarded. Entries at every other level are dropped
            // here.
            if (entry.Level == LogLevel.Error || entry.Level == LogLevel.Fatal)
            {
                // RaiseErrorLogged is called directly from Write, so whatever it costs falls on
                // the thread that logged the entry.
                Laguna.Reporting.RaiseErrorLogged(entry);
            }
        }

        /// <summary>
        /// Initializes the specified serializer.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        public void Initialize(JsonSerializer serializer)
        {
        }
    }
}
