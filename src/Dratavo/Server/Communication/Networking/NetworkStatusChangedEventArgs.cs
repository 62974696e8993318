/*
 * Carries the new network status to NetworkStatusChanged handlers. The value is set once in the
 * constructor and cannot change.
 */
using System;

namespace Dratavo.Server.Communication.Networking
{
    public class NetworkStatusChangedEventArgs : EventArgs
    {
        private readonly NetworkStatusType _status;

        public NetworkStatusType Status
        {
            get { return _status; }
        }

        public NetworkStatusChangedEventArgs(NetworkStatusType status)
        {
            _status = status;
        }
    }
}
