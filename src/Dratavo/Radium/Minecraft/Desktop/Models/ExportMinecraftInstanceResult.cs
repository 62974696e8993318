/*
 * Holds the fixed outcome of an export: a result type, a reason and an optional exception. The
 * constructor sets all three and nothing changes them afterwards.
 */
using System;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
    public class ExportMinecraftInstanceResult
    {
        public ExportMinecraftInstanceResultType Result { get; private set; }

        public string Reason { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>
        /// Reason defaults to an empty string rather than null.
        /// </summary>
        public ExportMinecraftInstanceResult(ExportMinecraftInstanceResultType result, string reason = "", Exception exception = null)
        {
            Result = result;
            Reason = reason;
            Exception = exception;
        }
    }
}
