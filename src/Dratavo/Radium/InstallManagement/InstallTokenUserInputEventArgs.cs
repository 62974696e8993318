/*
 * Event data that pairs an InstallTokenUserInputType with an optional string value, which is null
 * when the constructor is not given one.
 */
using System;

namespace Dratavo.Radium.InstallManagement
{
    public class InstallTokenUserInputEventArgs : EventArgs
    {
        public InstallTokenUserInputType Type { get; set; }
        public string Value { get; set; }

        public InstallTokenUserInputEventArgs(InstallTokenUserInputType type, string value = null)
        {
            Type = type;
            Value = value;
        }
    }
}
