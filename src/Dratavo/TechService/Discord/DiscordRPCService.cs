/*
 * Publishes Discord rich presence through a DiscordRpcClient. Initialize must be called first: it
 * records the start time, creates the client, subscribes to its ready, error and connection-failed
 * events and starts it. Until then ClearPresence and UpdatePresence throw
 * InvalidOperationException. The isClientReady flag is set by the ready event and cleared by
 * connection failures, and UpdatePresence skips its work while it is false. ShutDown and Dispose
 * clear the presence and dispose the client, and after a successful dispose the client field is
 * null again.
 */
using System;
using Dratavo.Extensions;
using Dratavo.Logging;
using DiscordRPC;
using DiscordRPC.Message;

namespace Dratavo.TechService.Discord
{
	public class DiscordRPCService : IDiscordRPCService, IDisposable
    {
		private DiscordRpcClient client;
        /// <summary>
        /// Captured in Initialize and reused as the presence timestamp when endTime is 0, so
        /// elapsed time counts from initialization.
        /// </summary>
        private Timestamps tsStartTime;
		
		private readonly ILogger logger;
		private readonly string applicationID = "YOUR_DISCORD_APPLICATION_ID";
		/// <summary>
		/// True only between a ready message and the next connection failure.
		/// </summary>
		private bool isClientReady = false;

		public DiscordRPCService(ILogger logger)
		{
			this.logger = logger;
		}

		#region Public methods
		public void Initialize()
		{
            tsStartTime = Timestamps.Now;
            client = new DiscordRpcClient(applicationID);

            client.OnReady += OnClientReady;
            client.OnError += OnClientError;
			client.OnConnectionFailed += OnConnectionFailedEvent;
			client.Initialize();
			logger.Info("Discord RPC client initialized successfully.");
		}

		public void ClearPresence()
        {
			ValidateClient();
			// Unlike UpdatePresence, this does not wait for the ready state.
			client.SetPresence(null);
        }

        public void UpdatePresence(
            string details, 
            string state, 
            string largeImageKey, 
            string largeImageText,
            string smallImageKey,
            string smallImageText,
			bool showTimestamps, 
			double endTime,
			string button1Text, string button1Url,
			string button2Text, string button2Url,
			string button3Text, string button3Url)
        {
			// Before the client is ready, updates are dropped, not queued, so a caller must resend
			// once the connection is up.
			ValidateClient();
			if(!isClientReady)
			{
				return;
			}
			// Each field is cut to a fixed length: 128 characters for text and tooltips, 256 for
			// image keys. Null inputs stay null through the ?. operator.
			var presence = new RichPresence
			{
				Details = details?.Truncate(128),
				State = state?.Truncate(128),
				Assets = new Assets
				{
					LargeImageKey = largeImageKey?.Truncate(256), // Key for large image
					SmallImageKey = smallImageKey?.Truncate(256),
					LargeImageText = largeImageText?.Truncate(128), // Tooltip for large image
					SmallImageText = smallImageText?.Truncate(128), // Tooltip for small image
				}
			};
			
			if (showTimestamps){
                // endTime 0 shows elapsed time since Initialize; any other value is passed to
                // Timestamps.FromTimeSpan.
                presence.Timestamps = endTime == 0 ? tsStartTime : Timestamps.FromTimeSpan(endTime);
            }

            // Initialize buttons list for each call
            var buttons = new System.Collections.Generic.List<Button>();

            // First button (optional)
            if (!string.IsNullOrWhiteSpace(button1Text) && !string.IsNullOrWhiteSpace(button1Url))
            {
                buttons.Add(new Button
                {
                    Label = button1Text?.Truncate(32),
                    Url = button1Url?.Truncate(512)
                });
            }

            // Second button (optional)
            if (!string.IsNullOrWhiteSpace(button2Text) && !string.IsNullOrWhiteSpace(button2Url))
            {
                buttons.Add(new Button
                {
                    Label = button2Text?.Truncate(32),
                    Url = button2Url?.Truncate(512)
                });
            }

            // Third button (optional)
            if (!string.IsNullOrWhiteSpace(button3Text) && !string.IsNullOrWhiteSpace(button3Url))
            {
                buttons.Add(new Button
                {
                    Label = button3Text?.Truncate(32),
                    Url = button3Url?.Truncate(512)
                });
            }

            // Only buttons with both non-blank text and URL are kept, in order 1, 2, 3. For
            // example, setting only buttons 2 and 3 gives a two-element array, and setting none
            // gives an empty array.
            presence.Buttons = buttons.ToArray();

            // Send failures are logged and not rethrown to the caller.
            try
			{
				client.SetPresence(presence);
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Error updating Discord presence.");
			}
		}

		public void ShutDown()
		{
			logger.Info("Shutting down Discord RPC client.");
			Dispose();
		}

		/// <summary>
		/// Repeated calls return early because the client is then null or already disposed.
		/// </summary>
		public void Dispose()
		{
			if (client == null)
			{
				return;
			}

			if (client.IsDisposed)
			{
				return;
			}
			// If clearing or disposing throws, the error is logged and the client field stays
			// non-null.
			try
			{
				client.ClearPresence();
				logger.Info("Clearing Discord presence.");
				client.Dispose();
				client = null;
				logger.Info("Discord RPC client disposed successfully."); 
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Error disposing Discord RPC client.");
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Checks only that Initialize has run; it does not check readiness.
		/// </summary>
		private void ValidateClient()
		{
			if (client == null)
			{
				logger.Error("Discord RPC failed. Discord RPC client is not initalized.");
				throw new InvalidOperationException("Discord RPC client is not initialized.");
			}
		}
		#endregion

		#region Event handlers
		private void OnClientReady(object sender, ReadyMessage args)
		{
			logger.Info("Discord RPC client is ready.");
			isClientReady = true;
		}

		private void OnClientError(object sender, ErrorMessage args)
		{
			logger.Error("Discord RPC client encountered an error: " + args.Message);
		}

		/// <summary>
		/// Warns only on the first failure after a ready connection, so repeated failed attempts
		/// while already disconnected log nothing.
		/// </summary>
		private void OnConnectionFailedEvent(object sender, ConnectionFailedMessage args)
		{
			if(isClientReady)
			{
				logger.Warn("Discord RPC client has lost connection");
			}
			isClientReady = false;
		}
		#endregion
	}
}
