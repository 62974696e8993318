using System;
using System.Linq;

namespace Dratavo.Radium.DesktopService.Framework
{
    /// <summary>   Interface for an event proxy. This allows accessing privately defined events indirectly. </summary>
    public interface IReflectionEventProxy
    {
        /// <summary>   Subscribes to the event provided. </summary>
        event EventHandler<EventProxyEventArgs> EventFired;

        /// <summary>   Gets the name of the event. </summary>
        ///
        /// <value> The name of the event. </value>
        string EventName { get; }

        /// <summary>   Gets the event handler.
        ///             Can be used to unregister the proxy from the event when the proxy is no longer needed. </summary>
        ///
        /// <value> The event handler. </value>
        Delegate EventHandlerDelegate { get; }
    }
}
