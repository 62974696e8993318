/*
 * Contract for a server that hosts route-keyed socket services, can be started and stopped, and
 * reports its port.
 */
namespace Dratavo.Radium.Html.Providers.RadiumSockets
{
    using System;

    public interface IRadiumSocketServer
    {
        void AddService(string route, Func<string, ISocketService> serviceFactory);

        void Start();

        void Stop();

        int Port { get; }
    }
}
