/*
 * Event data for a received command, holding the command text and a code string. Both are
 * read-only after construction.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Command
{
    public class CommandReceivedEventArgs : EventArgs, IDesktopAdapterModel
    {
        private string _code;

        private string _command;

        public string Code
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _code;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _code = value;
            }
        }

        public string Command
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _command;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _command = value;
            }
        }

        /// <summary>
        /// The parameter order is command then code, the reverse of the property order. Swapping
        /// two positional string arguments would compile and silently mix the values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public CommandReceivedEventArgs(string command, string code)
        {
            Code = code;
            Command = command;
        }
    }
}
