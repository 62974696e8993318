/*
 * Wraps one named event. It exposes the event's name and a handler delegate, and reports firings
 * through EventFired with EventProxyEventArgs.
 */
using System;

namespace Dratavo.Radium.Desktop.Framework
{
    public interface IReflectionEventProxy
    {
        event EventHandler<EventProxyEventArgs> EventFired;

        string EventName { get; }
		Delegate EventHandlerDelegate { get; }
    }
}
