/*
 * Tracks one voice automatch per game session ID and decides, each time a watched game's state
 * changes, whether to start matching players into a shared voice channel. Process runs gate checks
 * on the process, player count, connection and user settings, then hands off to a background task.
 * That task handshakes with the voice service, polls check-ins until a second player appears,
 * shows the result in the overlay and can join. A static token and owner pair, guarded by a lock,
 * allows only one such background task at a time. Cancel stops that task and declines the match on
 * the service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Dratavo.CloudServices.Client;
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Localization;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Overlay;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Radium.Overlay.Networking;
using Dratavo.Radium.Utilities;
using NorsaRex.Client;
using NorsaRex.Core.NorsaRexService;

namespace Dratavo.Radium.Voice
{
	public class Automatch
	{
		private static readonly LogCategory _log = new LogCategory("Voice.Automatch");
		/// <summary>
		/// Registry of instances keyed by session ID, filled lazily by Lookup and read and written
		/// only under _mapLook.
		/// </summary>
		private static readonly Dictionary<long, Automatch> _sessions = new Dictionary<long, Automatch>();
		private static readonly SmartLock _mapLook = new SmartLock("Automatch._mapLook");
		/// <summary>
		/// Guards _handshakeToken and _handshakeObj, which together name the one automatch whose
		/// background task is currently allowed to run.
		/// </summary>
		private static readonly SmartLock _handshakeLock = new SmartLock("Automatch._handshakeLock");
		/// <summary>
		/// Shared empty list that replaces a null Users array from the service, so callers can run
		/// LINQ over Users without null checks.
		/// </summary>
		private static VoiceHandshakeUser[] _emptyArray = new VoiceHandshakeUser[0];
		private static System.Threading.CancellationTokenSource _handshakeToken;
		private static Automatch _handshakeObj;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static Automatch Lookup(long sessionId, Int32 gameID = 0)
		{
			using (_mapLook.Enter())
			{
				Automatch match;
				_sessions.TryGetValue(sessionId, out match);
				if (match == null)
				{
					match = new Automatch(sessionId) { GameID = gameID };
					_sessions[sessionId] = match;
				}

				if (gameID != 0 && gameID != match.GameID)
				{
					_log.Warn("Automatch::gameID was missing/incorrect, but I fixed it!", new { gameID, match });
					match.GameID = gameID;
				}

				return match;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private Automatch(long sessionId)
		{
			SessionID = sessionId;
		}

		public Int64 SessionID
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private set;
		}

		public Int32 GameID
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private set;
		}

		public GameStates GameState
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private set;
		}

		public String Name
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set;
		}

		public String Avatar
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set;
		}

		public Int32 PlayerCount
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Process(GameStates newState, Int32 processId = 0)
		{
			try
			{
				_log.Info("Process():" + SessionID, null);
				// The new state is stored before any check, so it is recorded even when a later
				// check returns early; oldState is only used by the special case below.
				GameStates oldState = GameState;
				GameState = newState;

				// A non-zero processId selects that process directly; otherwise the first watched
				// process configured for this GameID is used.
				var currentProcess = processId != 0 ? ProcessManager.Instance[processId] : ProcessManager.Instance.Watching.FirstOrDefault(a => a.Config.GameID == GameID);
				if (currentProcess == null)
				{
					_log.Warn("Process not found.", new { processId, GameID });
					return;
				}

				if (!currentProcess.Config.SupportsAutoMatching)
				{
					_log.Warn("Process doesn't support automatching.", new { config = currentProcess.Config.Name });
					return;
				}

				if (PlayerCount < 1)
				{
					_log.Warn("Fewer than 1 player was detected at launch.  We're not connecting to a blank game! PlayerCount:" + PlayerCount, null);
					return;
				}

				// When already connected to this exact session, only the handshake list is
				// refreshed and no new background task is started.
				if (IsMonitoringSession())
				{
					_log.Info("We're already connected to this automatch.", null);
					GetHandshakeList();
					return;
				}

				// A lone player is not auto-connected; matching then depends on the create path or
				// on another player's client.
				if (PlayerCount == 1)
				{
					_log.Info("We were alone at launch, so this user probably created the automatch.", null);
					//We're monitoring this automatch, but since we're alone at entry, we don't auto-connect.
					//The create button is needed, or someone else needs to pick up the match before anyone
					//will connect.
					return;
				}

				if (newState == GameStates.EndOfGame)
				{
					_log.Info("We were not connected, but we do match the criteria otherwise.  Let's try connecting.  PlayerCount:" + VoiceManager.Instance.Users.Count, null);
					return;
				}

				//This is uber hack-y.  Thanks to throw_into and such being allowed for this game.
				if (GameID == 458 && newState == GameStates.Lobby && oldState != GameStates.EndOfGame && AlreadyConnectedToAutomatch() && VoiceManager.Instance.Users.Count > 1)
				{
					_log.Info("Hack-Y D2 AutoMatch into IntoDeadSide, http://images.example/screenshot.jpg" + VoiceManager.Instance.Users.Count, null);
					return;
				}

				// With matching disabled, the overlay still gets an AutoMatch event carrying the
				// session ID, so it can offer matching manually.
				if (!IsAutomatchEnabled(currentProcess))
				{
					OverlayManager.Instance.TriggerEvent("AutoMatch", SessionID.ToString(CultureInfo.InvariantCulture), GameID, 0);
					return;
				}

				//Cancelable task instead of putting this task.delay in the Process thread.  Since process can be triggered so many times by injections.
				StartProcessCancelable(this);
			}
			catch (Exception ex)
			{
				_log.Error(ex, "Process() Error", null);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool IsAutomatchEnabled(ProcessEventArgs currentProcess)
		{
			var globalSettings = Laguna.Config<Desktop.Models.Settings.Laguna.GlobalIngameSettings>(s => s.Settings.Ingame);
			if (globalSettings == null)
			{
				_log.Warn("Failed to get global settings from Laguna.", null);
				return false;
			}

			//Automatching has been disabled globally
			if (globalSettings.AutoMatching == false)
			{
				_log.Warn("Automatching was disabled by the user in Global Settings.", null);
				return false;
			}

			var gameSettings = Array.Find(globalSettings.Games, c => c.GameID == currentProcess.Config.GameID);

			//Without game-specific settings, the game's default decides.
			if (gameSettings == null)
			{
				_log.Warn("Failed to get game settings from Laguna for game:" + currentProcess.Config.GameConfig.Name, null);
				if (currentProcess.Config.DefaultAutomatchEnabled)
				{
					return true;
				}
				return false;
			}

			//Automatching enabled/disabled by the user in the game-specific settings.
			if (gameSettings.AutoMatching)
			{
				return true;
			}

			_log.Warn("Automatching was disabled by user in Game Settings." + currentProcess.Config.GameConfig.Name, null);
			return false;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void StartProcessCancelable(Automatch a)
		{
			System.Threading.CancellationToken token;
			using (_handshakeLock.Enter())
			{
				if (_handshakeObj == a)
				{
					//This Automatch has already been processed once, and nothing needs to change.  Exit early.  Leave the existing token alone.
					return;
				}

				if (_handshakeToken != null)
				{
					//This Automatch requires attention, and some other match was already in process.  Cancel that
					//other instance.
					_handshakeToken.Cancel();
				}

				_handshakeToken = new System.Threading.CancellationTokenSource();
				_handshakeObj = a;
				token = _handshakeToken.Token;
			}
			TaskEx.TryRun(() => ProcessCancelable(a, token), token, null, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void StopCancelationToken(Automatch a)
		{
			// Cancels only when a still owns the slot, so a late Cancel from an older match cannot
			// stop a newer match's task.
			using (_handshakeLock.Enter())
			{
				if (_handshakeObj != a)
				{
					//Another automatch has started since this one wanted to stop, allow the other one to continue.
					return;
				}

				if (_handshakeToken != null)
				{
					_handshakeToken.Cancel();
					_handshakeToken = null;
					_handshakeObj = null;
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ProcessCancelable(Automatch a, System.Threading.CancellationToken cancelationToken)
		{
			try
			{
				var gameConfig = GameConfig.GetConfig(a.GameID);

				// Handshake attempt 1 registers the session; its response is what gets shown if
				// there are zero check-in attempts.
				AutoMatchHandshakeResponse response = a.GetHandshakeList();
				if (response == null)
				{
					//Something went wrong - user is not logged in.
					return;
				}

				for (int i = 0; i < gameConfig.AutoMatchCheckinAttempts; i++)
				{
					// WaitOne returns true only when the token is cancelled, so each delay is also
					// the point where cancellation is noticed.
					if (cancelationToken.WaitHandle.WaitOne(gameConfig.AutoMatchCheckinDelay))
					{
						_log.Debug("Automatch was cancelled.", null);
						return;
					}
					response = a.MarkCheckInStatus();
					if (response == null)
					{
						//Something went wrong - user is not logged in.
						return;
					}
					// More than one recent, non-declined user means this user plus at least one
					// other has checked in.
					if (response.Users.Count(u => u.IsRecent && !u.Declined) > 1)
					{
						//We found another person.  We're done waiting.
						break;
					}
				}
				// The overlay is updated whether or not a second player was found, so a lone user
				// sees the result too.
				a.CompleteAutomatch(response);
				if (!gameConfig.AutoJoin)
				{
					return;
				}

				if (response.Users.Count(u => u.IsRecent && !u.Declined) <= 1)
				{
					_log.Info("ProcessCancelable(): Aborted after a player declined or left the lobby.", response.Users);
					return;
				}

				// Before joining, there is a decline window of six 750 ms waits, about 4.5
				// seconds. Each round re-polls with attempt 2 and refreshes the overlay, so a
				// decline shows up before Join's own check-in count decides.
				for (int i = 0; i < 6; i++)
				{
					if (cancelationToken.WaitHandle.WaitOne(750))
					{
						_log.Debug("Automatch was cancelled.", null);
						return;
					}
					response = a.CheckDeclineStatus();
					if (response == null)
					{
						//Something went wrong - user is not logged in.
						return;
					}
					a.CompleteAutomatch(response);
				}
				a.Join();

			}
			catch (Exception ex)
			{
				_log.Error(ex, null, null);
		}
			finally
			{
				// The static slot is cleared however the task ends, whether it joined, was
				// cancelled or threw, as long as the slot still holds this task's token.
				using (_handshakeLock.Enter())
				{
					// CancellationToken equality compares the source, so only the task whose token
					// is still stored clears the slot; a newer task's slot is left in place.
					if (_handshakeToken != null && _handshakeToken.Token == cancelationToken)
					{
						_handshakeToken = null;
						_handshakeObj = null;
					}
				}
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool AlreadyConnectedToAutomatch()
		{
			// True for any automatch connection, whichever session it belongs to.
			return VoiceManager.Instance.IsConnected && VoiceManager.Instance.IsAutoMatch;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool IsMonitoringSession()
		{
			// Narrows AlreadyConnectedToAutomatch to this session's ID.
			return AlreadyConnectedToAutomatch() && VoiceManager.Instance.AutoMatchSessionID == this.SessionID;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void CompleteAutomatch(AutoMatchHandshakeResponse response)
		{
			AutoMatchData data = new AutoMatchData()
			{
				SessionID = SessionID.ToString(CultureInfo.InvariantCulture),
				PlayerCount = PlayerCount,
				ShowUnmatched = false,
				CheckInList = response.Users.Where(u => u.IsRecent && !u.Declined)
					.Select((u, i) => u.DisplayName ?? Strings.VoiceTool_DefaultUserName + (i + 1).ToString(CultureInfo.InvariantCulture))
					.ToArray(),
				IsAutomatched = AlreadyConnectedToAutomatch()
			};
			_log.Info("CompleteAutomatch: ", null);
			OverlayManager.Instance.TriggerEvent("Automatch", data, GameID, 0);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static int CountRecentUsers(AutoMatchHandshakeResponse response)
		{
			return response.Users.Count(u => u.IsRecent && !u.Declined);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Create()
		{
			Join(true);
			ClipboardUtility.Copy(Strings.Automatch_InviteLinkCopied + VoiceManager.Instance.InviteUrl);
		}

		/// <summary>
		/// Connect with the users found through the automatch, creating the automatch session when required.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Join(bool joinWhenSolo = false)
		{
			int userId = ServiceProxy.Instance.UserID;
			if (userId == 0)
			{
				_log.Error("No User is authenticated.", null);
				return;
			}
			AutoMatchHandshakeResponse response = MarkCheckInStatus();
			if (response == null)
			{
				//Something went wrong - user is not logged in.
				return;
			}

			if (!joinWhenSolo && response.Users.Count(u => u.IsRecent && !u.Declined) <= 1)
			{
				_log.Info("ProcessCancelable(): Aborted after a player declined or left the lobby.", response.Users);
				return;
			}

			ServiceResult<AutoMatchVoiceSessionResponse> result = VoiceServiceClient.Instance.TryCall(v => v.AutoMatchVoiceSession(ServiceProxy.Instance.Username, GameID, RadiumApp.ApplicationVersion, SessionID), "Join.AutoMatchVoiceSession", 2);
			if (result.Status != ServiceResultStatus.Success || result.Value.Status != AutoMatchVoiceSessionStatus.Successful)
			{
				AppHelper.Invoke(() => MessageBox.Show(L.Automatch_DefaultError, RadiumApp.ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Warning), null);
				return;
			}
			AutoMatchVoiceSessionResponse vsr = result.Value;

			//Send connect to service, which will open the connection for us.
			VoiceConnectionInfo creds = VoiceManager.Instance.CreateVoiceConnectionInfo(NorsaRex.Contracts.VoiceInstanceType.AutoMatchGroupVoice,
				ServiceProxy.Instance.Token,
				vsr.HostID,
				vsr.HostName,
				System.Net.IPAddress.Parse(vsr.IPAddress),
				vsr.InstanceCode,
				vsr.InviteUrl,
				vsr.Port,
				vsr.RegionName,
				userId,
				ServiceProxy.Instance.Username,
				Avatar,
				vsr.GameID,
				Name,
				null,
				null,
				SessionID,
				0,
				null
				);
			VoiceManager.Instance.JoinServer(creds, true, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Cancel()
		{
			_log.Info("Cancel():", null);
			StopCancelationToken(this);
			DeclineAutomatch();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private DeclineAutoMatchResponse DeclineAutomatch()
		{
			//Delegate the work to the service to Perform the call.
			var result = VoiceServiceClient.Instance.TryCall(v => v.DeclineAutoMatch(SessionID), "DeclineAutomatch", 2);

			if (result.Status != ServiceResultStatus.Success)
			{
				_log.Error(result.Exception, "DeclineAutomatch rpc error: " + result.Status, null);
				return new DeclineAutoMatchResponse { Status = DeclineAutoMatchStatus.Error };
			}
			return result.Value;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private AutoMatchHandshakeResponse GetHandshakeList()
		{
			AutoMatchHandshakeResponse match = TryHandshake(attempt: 1);
			if (match == null)
			{
				_log.Warn("First handshake try failed", null);
				return null;
			}

			return match;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private AutoMatchHandshakeResponse CheckDeclineStatus()
		{
			AutoMatchHandshakeResponse match = TryHandshake(attempt: 2);
			if (match == null)
			{
				_log.Warn("First handshake try failed", null);
				return null;
			}

			return match;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private AutoMatchHandshakeResponse MarkCheckInStatus()
		{
			AutoMatchHandshakeResponse response = TryHandshake(attempt: 3);
			if (response == null)
			{
				_log.Warn("First handshake try failed", null);
				return null;
			}
			if (VoiceManager.Instance.IsConnected && response.ExistingInstanceCode == VoiceManager.Instance.InstanceCode)
			{
				//This automatch was joined before matching was enabled.
				_log.Info("We are already connected to this automatch.  Monitoring for end of game.", null);
				VoiceManager.Instance.AutoMatchSessionID = SessionID;
				return null;
			}
			return response;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private AutoMatchHandshakeResponse TryHandshake(int attempt)
		{
			_log.Info("TryHandshake():" + attempt, null);
			ServiceResult<AutoMatchHandshakeResponse> result = VoiceServiceClient.Instance.TryCall(vs => vs.AutoMatchHandshakeByDisplayName(attempt, SessionID, DisplayName, GameID), "TryHandshake", 2);
			if (result.Status != ServiceResultStatus.Success)
			{
				_log.Error("Service handshake request Error:" + result.Status, null);
			}
			if (result.Value != null)
			{
				result.Value.Users = result.Value.Users ?? _emptyArray;
				if (result.Value.PlayerCount > PlayerCount)
				{
					_log.Warn("Service player count doesn't match players in lobby.", new { service = result.Value.PlayerCount, forgreen = PlayerCount, result.Value.Users });
				}

				if (result.Value.PlayerCount != result.Value.Users.Length)
				{
					_log.Warn("Service player didn't return the users in the result set.", new { service = result.Value.PlayerCount, returned = result.Value.Users.Length, result.Value.Users });
				}
			}

			return result.Value;
		}

		private String DisplayName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return Name ?? ServiceProxy.Instance.Username; }
		}
	}
}
