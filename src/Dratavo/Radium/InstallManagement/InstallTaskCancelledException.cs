/*
 * Thrown by the downloader when its async download reports cancellation.
 */
using System;

namespace Dratavo.Radium.InstallManagement
{
    public class InstallTaskCancelledException : Exception
    {
        public InstallTaskCancelledException()
        {
        }
    }
}
