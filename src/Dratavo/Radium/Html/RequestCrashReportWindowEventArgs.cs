/*
 * Carries the exit code attached to a request to show a crash report window.
 */
using System;

namespace Dratavo.Radium.Html
{
    public class RequestCrashReportWindowEventArgs : EventArgs
    {
        public RequestCrashReportWindowEventArgs(int exitCode)
        {
            ExitCode = exitCode;
        }
        
        public int ExitCode { get; set; }
    }
}
