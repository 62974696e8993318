using System.Diagnostics.CodeAnalysis;
using Dratavo.Logging;
using FS = Dratavo.Friends.Enums;
using Newtonsoft.Json;

namespace Dratavo.Radium.InstallManagement
{
    /// <summary>
    /// The type of operation the install task is performing
    /// </summary>
    public enum InstallTaskReportsStatusType
    {
        /// <summary>
        /// The task reports status that is both numeric and text based
        /// </summary>
        Always,

        /// <summary>
        /// The task does not report status updates
        /// </summary>
        None,

        /// <summary>
        /// The task does not report numeric status updates
        /// </summary>
        NoNumericProgress,

        /// <summary>
        /// The task reports only numeric status updates
        /// </summary>
        NumericOnly
    }
}
