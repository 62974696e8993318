using System;

namespace Dratavo.Radium.BugReporting
{
    /// <summary>
    /// One entry per autoreported action name, holding when it was last sent.
    /// </summary>
    public class AutoreportDateInfo
    {
        /// <summary>
        /// The name of the action that was autoreported.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// When it was last autoreported. This should always be UTC time.
        /// </summary>
        public DateTime LastAutoreportUtc { get; set; }
    }
}
