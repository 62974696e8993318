/*
 * Adapts an ISocketService to websocket-sharp's per-session behavior. It forwards open, close,
 * message and error events to the service, and it broadcasts whatever the service raises through
 * MessageSent to every session on the same service route.
 */
using System;
using System.IO;

using WebSocketSharp;
using WebSocketSharp.Server;

using Dratavo.Radium.Html.Providers.RadiumSockets;
using Dratavo.Logging;

namespace Dratavo.Radium.Html.Providers.WebSockets {
	
	public class WebSocketServiceBehavior : WebSocketBehavior {
		private readonly ISocketService _service;

		public WebSocketServiceBehavior( ISocketService service ) {
			if ( service == null ) {
				throw new ArgumentNullException( "service" );
			}

			_service = service;
			IgnoreExtensions = true;
		}

		public ISocketService AdaptedService { get { return _service; } }

		public String Route { get { return _service.Route; } }

		protected override void OnOpen() {
			// The session ID is set and MessageSent is subscribed before OnConnect, so messages
			// raised during OnConnect are broadcast; OnClose unsubscribes only after OnDisconnect.
			_service.ID = ID;
			_service.MessageSent += OnMessageSent;
			_service.OnConnect();
		}

		protected override void OnClose( CloseEventArgs e ) {
			_service.OnDisconnect();
			_service.MessageSent -= OnMessageSent;
		}

		protected override void OnMessage( MessageEventArgs e ) {
			_service.OnReceive( e.Data );
		}

		protected override void OnError( WebSocketSharp.ErrorEventArgs e ) {
			_service.OnError();
		}

		private void OnMessageSent( object sender, SendMessageEventArgs e ) {
			try {
				if ( e.Stream != null ) {
					Sessions.BroadcastAsync( e.Stream, (int)e.Stream.Length, null );
				} else {
					Sessions.Broadcast( e.Message );
				}
			} catch ( Exception ex ) {
				Logging.Logger.Error( ex );
			}
		}
	}
}
