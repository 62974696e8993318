/*
 * Empty event-argument type that carries no data beyond what EventArgs provides.
 */
using System;

namespace Dratavo.Radium.DesktopService.Framework
{
    public class DesktopPubSubArgs : EventArgs
    {
        public DesktopPubSubArgs()
        {
        }
    }
}
