using System;
using System.Collections.Generic;
using System.Linq;

using WebSocketSharp.Server;
using WebSocketSharp;
using Dratavo.Radium.Html.Providers.RadiumSockets;
using Dratavo.Logging;

namespace Dratavo.Radium.Html.Providers.WebSockets {
	
	public class RadiumWebSocketServer : IRadiumSocketServer {
		private static readonly LogCategory Logger = new LogCategory("RadiumWebSocket");
		private static readonly HashSet<Int32> RestrictedPorts = new HashSet<Int32> {
			2049, // nfs
			3659, // apple-sasl / PasswordServer
			4045, // lockd
			6000, // X11
			6665, // Alternate IRC [Apple addition]
			6666, // Alternate IRC [Apple addition]
			6667, // Standard IRC [Apple addition]
			6668, // Alternate IRC [Apple addition]
			6669, // Alternate IRC [Apple addition]
			65535 // Unknown
		};
		private static readonly Int32 MaxTries = RestrictedPorts.Count * 2;

		#region Fields
		private WebSocketSharp.Server.WebSocketServer _server;
		private readonly Dictionary<String, Func<String, ISocketService>> _services;
		#endregion

		#region Constructor

		public RadiumWebSocketServer() {
			_services = new Dictionary<String, Func<String, ISocketService>>();
		}

		#endregion

		#region IRadiumSocketServer implementation

		public Int32 Port { get { return _server.Port; } }

		public void AddService( String route, Func<String, ISocketService> serviceFactory ) {
			_services[route] = serviceFactory;
		}

		public void Start() {
			Stop();

			//Try ports until we don't find a restricted one until the number of restricted ports.
			//Place bad ones in the pile, so it doesn't get allocated by itself again.
			var badServers = new List<WebSocketSharp.Server.WebSocketServer>( MaxTries );

			for ( Int32 tries = 1; tries <= MaxTries; tries++ ) {
				try {
					_server = CreateWebSocketServer();
					var logger = _server.Log;
					if ( logger != null )
					{
						logger.Output = new Action<LogData, String>( Log );
					}

					_server.Start();
					if ( _server.IsListening && !RestrictedPorts.Contains( Port ) ) {
						Logger.Info( "WebSocket listening", new { Port, tries, Paths = _server.WebSocketServices.Paths.ToList() } );
						break;
					}
				} catch ( Exception ex ) {
					Logger.Error( ex );
				}

				// if we're using a bad port, save it off so it doesn't get allocated by itself again. 
				try {
					Logger.Warn( "Restricted port was allocated: " + Port );
					badServers.Add( _server );
					_server = null;
				} catch ( Exception ex ) {
					Logger.Error( ex );
				}
			}

			//Closing all the invalid sockets.
			try {
				foreach ( var invalidServer in badServers ) {
					invalidServer.Stop();
				}
			} catch ( Exception ex ) {
				Logger.Error( ex );
			}

			if ( _server == null || !_server.IsListening ) {
				Logger.Error( "Failed to start RadiumWebSocketServer after " + MaxTries + " tries" );
			}
		}

		public void Stop() {
			if ( _server == null ) {
				return;
			}

			_server.Stop();
			_server = null;
		}

		public void Call<T>( Action<T> action ) where T : ISocketService {
			var hosts = _server.WebSocketServices.Hosts;

			var serviceBehaviors = hosts.SelectMany( h=> h == null || h.Sessions == null ? new WebSocketServiceBehavior[0] : h.Sessions.Sessions.OfType<WebSocketServiceBehavior>() ).Where( b=> b != null );

			var services = serviceBehaviors.Select( b=> b.AdaptedService ).OfType<T>();

			foreach ( var service in services ) {
				action( service );
			}
		}

		#endregion

		#region Private methods

		private WebSocketSharp.Server.WebSocketServer CreateWebSocketServer() {
			var server = new WebSocketSharp.Server.WebSocketServer( "ws://127.0.0.1:0" ); // every time we get a new port for host name security
			foreach ( var kvp in _services ) {
				var route = kvp.Key;
				var serviceFactory = kvp.Value;
				server.AddWebSocketService<WebSocketServiceBehavior>( route, () => new WebSocketServiceBehavior( serviceFactory( route ) ) );
			}

			return server;
		}

		private static void Log( LogData data, String file ) {
			if ( data == null ) {
				return;
			}

			var logMethod = GetLogMethod( data.Level );

			Logger.Log( logMethod, data.Date, null, data.Message );
		}

		private static Dratavo.Logging.LogLevel GetLogMethod( WebSocketSharp.LogLevel level ) {
			switch ( level ) {
				case WebSocketSharp.LogLevel.Debug:
					return Dratavo.Logging.LogLevel.Debug;
				case WebSocketSharp.LogLevel.Trace:
					return Dratavo.Logging.LogLevel.Trace;
				case WebSocketSharp.LogLevel.Warn:
					return Dratavo.Logging.LogLevel.Warn;
				case WebSocketSharp.LogLevel.Error:
				case WebSocketSharp.LogLevel.Fatal:
					return Dratavo.Logging.LogLevel.Error;
				default:
					return Dratavo.Logging.LogLevel.Info;
			}
		}
		#endregion
	}
}
