using System;
using System.Linq;

namespace Dratavo.Radium.Html.Providers.RadiumSockets
{
	/// <summary> Multi-Service HTTP web-sockets server that serves both plain HTTP and web-sockets traffic.
	/// Based on sample code from http://sta.github.io/websocket-sharp/ and https://github.com/sta/websocket-sharp. </summary>
	public interface IRadiumSocketServer
	{
		/// <summary> The port this server is listening on, may bind to port other than one requested if failure occurs. </summary>
		int Port { get; }

		/// <summary> Adds the service to the server.  The service instance will not be created until a new connection to the service path is requested. </summary>
		/// <param name="route"> The web-sockets route to use, cannot be null or empty, must start with leading slash (/). </param>
		/// <param name="serviceFactory"> The service factory method to use. </param>
		void AddService( string route, Func<string, ISocketService> serviceFactory );

		/// <summary> Starts the server, attempts to get a new port if needed. </summary>
		void Start();

		/// <summary> Stops the server and all connected services. </summary>
		void Stop();

		/// <summary> Invokes the specified action against all service instances connected to the server. </summary>
		/// <typeparam name="T"> Type of service to invoke the action against. </typeparam>
		/// <param name="action"> The action. </param>
		void Call<T>( Action<T> action ) where T : ISocketService;
	}
}
