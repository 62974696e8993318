/*
 * Forwards events raised by desktop adapter instances to one EventFired handler. Listen walks the
 * adapter info's events and asks the proxy cache for each event key. The cache factory builds a
 * proxy and attaches the shared _eventFiredHandler to the instance. When an adapter event fires,
 * that handler reaches _filteredEventFiredHandler through the static unbound delegate, which
 * re-raises it with the listener as sender.
 */
namespace Dratavo.Radium.Desktop.Framework
{
    using System;
    using Dratavo.Bindings;
    using Dratavo.Common;

    public sealed class DesktopAdaptersEventListener : IDisposable
    {
        public EventHandler<EventProxyEventArgs> EventFired;

        /// <summary>
        /// Shared by every listener; given a listener, it calls that listener's
        /// _filteredEventFiredHandler.
        /// </summary>
        private static readonly Action<DesktopAdaptersEventListener, object, EventProxyEventArgs> _unboundEventFiredHandler =
            UnboundDelegate.Create<DesktopAdaptersEventListener, EventProxyEventArgs>(l => l._filteredEventFiredHandler);

        private readonly WeakDelegate<object, EventProxyEventArgs> _eventFiredHandler;
        private readonly SimpleCache<string, IReflectionEventProxy> _eventProxies;
               
        public DesktopAdaptersEventListener()
        {
            this._eventProxies = new SimpleCache<string, IReflectionEventProxy>();
            this._eventFiredHandler = WeakDelegate.Create<DesktopAdaptersEventListener, object, EventProxyEventArgs>(
                this,
                _unboundEventFiredHandler);
        }
        
        public void Listen(object instance, IDesktopAdapterInfo adapterInfo)
        {
            foreach (DesktopAdapterEventInfo @event in adapterInfo.Events)
            {
                this._eventProxies.GetOrCreate(
                    @event.Key,
                    () =>
                    {
                        // Create an event proxy for accessing the desktop window's specified event.
                        IReflectionEventProxy proxy = @event.CreateProxy();
                        // This runs only inside the cache factory, so the handler is attached when
                        // the proxy for this key is built.
                        @event.AddEventHandler(proxy, instance, this._eventFiredHandler.Invoke);
                        return proxy;
                    });
            }
        }

        #region Filtering & Handling

        private void _filteredEventFiredHandler(object sender, EventProxyEventArgs e)
        {
            // Copied to a local so that a handler cleared between the null check and the call
            // cannot cause a null reference.
            EventHandler<EventProxyEventArgs> eventFired = this.EventFired;
            if(eventFired != null)
            {
                eventFired(this, e);
            }
        }

        #endregion
        
        public void Dispose()
        {
        }
    }
}
