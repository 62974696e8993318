using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Overlay;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Radium.Overlay.Networking;
using Dratavo.Radium.Settings;
using System;
using System.Collections.Concurrent;
using System.ServiceModel;

namespace Dratavo.Radium.Desktop.Adapters
{
	/// <summary>
	/// Class for interacting with the Overlay for this application
	/// </summary>
	public class OverlayAdapter : IOverlayAdapter, IDesktopAdapter
	{
		/// <summary>
		/// Raised when an error occurs in the overlay.
		/// </summary>
		public event EventHandler<OverlayErrorEventArgs> ShowError;

		/// <summary>
		/// Raised when the user's game has crashed.
		/// </summary>
		public event EventHandler<GameCrashEventArgs> GameCrash;

		/// <summary>
		/// Raised when the overlay failed to hook to a game (perhaps it wasn't installed correctly).
		/// </summary>
		public event EventHandler<OverlayHookFailedEventArgs> OverlayHookFailed;

		/// <summary>
		/// Raised when the user submits a game crash report.
		/// </summary>
		[AdapterIgnored]
		public event EventHandler<GameCrashReportEventArgs> SubmitGameCrashReport;

		/// <summary>
		/// Raised when the overlay is installed.
		/// </summary>
		public event EventHandler<OverlayInstallCompletedEventArgs> OverlayInstallCompleted;

		/// <functionExpectation>
		/// Should be called at startup to do overlay initialization
		/// </functionExpectation>
		public void Initialize()
		{
			
		}

		/// <functionExpectation>
		/// Displays an error to the user
		/// </functionExpectation>
		/// <param name="error">A string of the error to display (displays via overlay)</param>
		public void RaiseError( string error )
		{
			EventHandler<OverlayErrorEventArgs> handle = ShowError;
			if( null != handle )
				handle( this, new OverlayErrorEventArgs( error ) );
		}

		/// <functionExpectation>
		/// Displays a voice invite prompt to the user
		/// </functionExpectation>
		/// <param name="id">Id of the channel</param>
		/// <param name="senderName">name to display in the prompt</param>
		/// <param name="senderAvatarUrl">Icon for the prompt</param>
		/// <param name="isGroup">is this a group channel</param>
		public void ShowVoiceInvite( string id, string senderName, string senderAvatarUrl, bool isGroup )
		{
			// Argument order is positional and the overlay reads it by index, so id, name, avatar
			// and group flag must stay in this order; the flag goes as lowercase text.
			OverlayManager.Instance.TriggerEvent( "voiceinvite", new string[] { id, senderName, senderAvatarUrl, isGroup ? "true" : "false" } );
		}

		/// <summary>
		/// Raises the <see cref="GameCrash"/> event.
		/// </summary>
		/// <param name="e"></param>
		public void RaiseGameCrash( ProcessEventArgs e )
		{
			// Crashes without a config or with a game id of zero or less are dropped, with no
			// report id stored and no event raised.
			if( null == e.Config || e.Config.GameID <= 0 )
				return;

			Guid uniqueReportId = Guid.NewGuid();
			// The id is stored before the event is raised, so a reply coming back quickly can
			// already be found by SendGameCrashReport.
			uniqueReportIds.TryAdd( uniqueReportId, e );

			EventHandler<GameCrashEventArgs> handle = GameCrash;
			if( null != handle )
				handle( this, new GameCrashEventArgs( e.Config.GameID, uniqueReportId ) );
		}

		/// <summary>
		/// Sends a game crash report to subscribed parties.
		/// </summary>
		/// <param name="id">Id of the crash report the submission refers to.</param>
		/// <param name="description">Description the user submitted.</param>
		public void SendGameCrashReport( string id, string description )
		{
			try
			{
				Guid uniqueReportId = Guid.Empty;
				// Only the hyphenated "D" form parses, e.g.
				// "0f8fad5b-d9cb-469f-a165-70867728950e"; braced or unhyphenated ids are logged
				// and ignored.
				if( Guid.TryParseExact( id, "D", out uniqueReportId ) )
				{
					// The entry is read, not removed, so the same id can be submitted again and
					// each submission raises the event.
					ProcessEventArgs args =
						uniqueReportIds.TryGetValue( uniqueReportId );

					if( null == args )
					{
						Logger.Warn( "Game Crash Report detected, received a response but the source CLSID did not exist locally." );
						return;
					}

					EventHandler<GameCrashReportEventArgs> handle = SubmitGameCrashReport;
					if( null != handle )
						handle( this, new GameCrashReportEventArgs( args, description ) );
				}
				else
				{
					Logger.Warn( "Received Game Crash Report from local web socket but couldn't parse the CLSID." );
				}
			}
			catch( Exception ex )
			{
				// Any exception, including one from a subscriber, is logged here and never reaches
				// the caller.
				Logger.Error( ex );
			}
		}

		#region Plugin Passthroughs

		/// <summary>
		/// Clears the current voice invite, if one exists
		/// </summary>
		public void ClearVoiceInvite()
		{
			OverlayManager.Instance.TriggerEvent( "clearvoice" );
		}

		#endregion Plugin Passthroughs

		/// <summary>
		/// Concurrent because crash events and incoming submissions may arrive on different
		/// threads; entries are never removed in this class.
		/// </summary>
		private ConcurrentDictionary<Guid, ProcessEventArgs> uniqueReportIds = new ConcurrentDictionary<Guid, ProcessEventArgs>();

		#region Overlay Installation

		/// <summary>
		/// Raises the <see cref="OverlayHookFailed"/> event.
		/// </summary>
		/// <param name="gameID">ID of the game for which the hook failed.</param>
		public void RaiseOverlayHookFailed( int gameID )
		{
			EventHandler<OverlayHookFailedEventArgs> handle = OverlayHookFailed;
			if( null != handle )
				handle( this, new OverlayHookFailedEventArgs( gameID ) );
		}

		/// <summary>
		/// Check to see if the overlay is installed.
		/// </summary>
		public bool IsOverlayInstalled()
		{
			return BaseSettings<Overlay.CompanionSettings>.Instance.OverlayIsInstalled;
		}

		/// <summary>
		/// Installs the overlay.
		/// </summary>
		public void InstallOverlay()
		{
			// The install runs off the calling thread, so the completion event is raised on a
			// background thread and UI subscribers must marshal back themselves.
			TaskEx.TryRun(delegate
			{
				bool result = BaseSettings<Overlay.CompanionSettings>.Instance.InstallOverlay();
				RaiseOverlayInstallComplete( result );
			} );
		}

		/// <summary>
		/// Raises the <see cref="OverlayInstallCompleted"/> event.
		/// </summary>
		/// <param name="result">Result from the install operation.</param>
		public void RaiseOverlayInstallComplete( bool result )
		{
			EventHandler<OverlayInstallCompletedEventArgs> handle = OverlayInstallCompleted;

			if( null != handle )
				handle( this, new OverlayInstallCompletedEventArgs( result ) );
		}

		#endregion
	}
}
