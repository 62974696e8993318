/*
 * Tracks which game processes are running, pushes the current game's ID and state to the audio
 * manager, voice manager and desktop layer, and manages a friends connection lifecycle around the
 * service proxy. The constructor subscribes to service connect and disconnect, overlay
 * friends-list commands and voice manager events, and registers a command handler. On service
 * connect, Connect runs through TaskEx.TryRun, starts the nested process watcher under
 * _connectionLock, then raises property changes and replays commands that were queued while
 * IsConnected was false. The nested watcher keeps a list of processes with a positive game ID and
 * treats the most recently added one as current. On service disconnect the watcher stops, friend
 * suggestions are cleared and the bound properties are re-announced.
 */
using Dratavo.Common;
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Friends;
using Dratavo.Logging;
using Dratavo.Radium.Collections;
using Dratavo.Radium.Desktop.Laguna;
using Dratavo.Radium.Desktop.Models.GameIdentity;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Overlay;
using Dratavo.Radium.Overlay.GameCommands;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Radium.Utilities;
using Dratavo.Radium.Voice;
using Dratavo.Radium.Voice.Audio;
using Dratavo.SocketInterface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using Dratavo.Common.Threading.LockManager;
using Dratavo.Radium;
using Dratavo.Radium.Desktop;

namespace Dratavo.Radium.Friends
{
	/// <summary>
	/// The shared instance is reached through BaseSingleton&lt;FriendsManager&gt;.Instance;
	/// creating it is what attaches every event subscription and registers the command handler,
	/// since all of that happens in the instance constructor.
	/// </summary>
	[global::Dratavo.Common.MirroredSingleton]
	public class FriendsManager : global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Friends.FriendsManager>
	{
		/// <summary>
		/// Created in the static constructor with an Info alpha level; every catch block in this
		/// class, including those in the nested watcher, logs through it.
		/// </summary>
		private static readonly global::Dratavo.Logging.LogCategory Logger;
		
		private readonly int _randomReconnectDelaySeconds;
		
		/// <summary>
		/// Created once in the constructor, started by Connect and stopped by Shutdown and on
		/// service disconnect. Its CurrentProcess feeds CurrentGameID, CurrentGameState,
		/// ShareGameStatus and the voice connect handler.
		/// </summary>
		private readonly global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher _watcher;
		
		private bool _attachedToOverlay;
		
		/// <summary>
		/// Holds commands that arrive while IsConnected is false. ProcessQueuedCommands drains it
		/// at the end of each Connect, so a concurrent queue lets CallCommand add items while a
		/// drain is in progress.
		/// </summary>
		private global::System.Collections.Concurrent.ConcurrentQueue<global::Dratavo.Radium.Utilities.CommandProcessor.Command> queuedCommands;
		
		/// <summary>
		/// Keyed by each suggestion's FriendID, so the key selector passed in the constructor
		/// decides identity. ClearFriendSuggestions empties it together with the two suggestion
		/// timestamps.
		/// </summary>
		private readonly global::Dratavo.Radium.Collections.KeyedItemObservableCollection<int, global::Dratavo.Radium.Friends.FriendSuggestion> _suggestedFriends;

		/// <summary>
		/// Volatile so IsConnected sees a write from another thread; while it is true IsConnected
		/// reports false and CallCommand queues instead of sending.
		/// </summary>
		private volatile bool _isConnecting;
		
		private int _connectionAttempts;

		/// <summary>
		/// A TickCount value in milliseconds. It starts 600000 ms (ten minutes) in the past and is
		/// pushed back the same way on disconnect, so it reads as an attempt made ten minutes ago.
		/// </summary>
		private int _lastConnectionAttempt;

		/// <summary>
		/// Backing source for both CurrentServerTime and CurrentServerOffset.
		/// </summary>
		private readonly global::IW7Dp5VEgrLMJt70p9.TDKoltQZePlSvMtD6d _serverTime;

		/// <summary>
		/// A TickCount deadline in milliseconds; ReconnectSeconds and TotalReconnectSeconds both
		/// subtract the current TickCount from it when read.
		/// </summary>
		private int _nextConnectionAttempt;

		/// <summary>
		/// Cache used by TotalReconnectDurationSeconds to hold the countdown length it first
		/// observed.
		/// </summary>
		private int _totalReconnectDurationSeconds;
		
		private readonly global::System.Timers.Timer _reconnectionTimer;
		
		private bool _hasConnected;
		
		/// <summary>
		/// Guards Connect; a caller that cannot take it within 1000 ms logs a warning and returns
		/// without starting the watcher.
		/// </summary>
		private readonly object _connectionLock;
		
		/// <summary>
		/// Created unsignaled; ManualReconnect sets it, and as a ManualResetEvent it stays signaled
		/// until something resets it.
		/// </summary>
		private readonly global::System.Threading.ManualResetEvent _reconnectEvent;
		
		private string _currentUserAvatarUrl;

		public static readonly global::Dratavo.Logging.LogCategory UnreadLogger;

		/// <summary>
		/// Public delegate field invoked by SignalWake; being a field rather than an event, any
		/// holder can replace or clear the whole delegate.
		/// </summary>
		public global::System.Action Wake;
		
		/// <summary>
		/// Set to one day in the static constructor.
		/// </summary>
		private static readonly global::System.TimeSpan SuggestionCheckInterval;

		/// <summary>
		/// Set to one hour in the static constructor.
		/// </summary>
		private static readonly global::System.TimeSpan SuggestionRetryInterval;
		
		/// <summary>
		/// Reset to default(DateTime) by ClearFriendSuggestions.
		/// </summary>
		private global::System.DateTime _lastSuggestionCheck;
		
		/// <summary>
		/// Reset to default(DateTime) by ClearFriendSuggestions.
		/// </summary>
		private global::System.DateTime _lastSuggestionResponse;

		/// <summary>
		/// Has no body; all setup is done by the constructors.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Initialize()
		{
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public FriendsManager()
		{
			// Created before any subscription because the voice handlers attached below read
			// _watcher.CurrentProcess.
			this._watcher = new global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher();
			this.queuedCommands = new global::System.Collections.Concurrent.ConcurrentQueue<global::Dratavo.Radium.Utilities.CommandProcessor.Command>();
			this._suggestedFriends = new global::Dratavo.Radium.Collections.KeyedItemObservableCollection<int, global::Dratavo.Radium.Friends.FriendSuggestion>(suggestion => suggestion.FriendID, null);
			// 600000 ms is ten minutes; the same backdating is applied again in
			// Instance_ServiceDisconnected.
			this._lastConnectionAttempt = global::System.Environment.TickCount - 600000;
			this._serverTime = new global::IW7Dp5VEgrLMJt70p9.TDKoltQZePlSvMtD6d();
			// First deadline sits 10000 ms after construction, so TotalReconnectSeconds reads 10
			// right after the instance is built.
			this._nextConnectionAttempt = global::System.Environment.TickCount + 10000;
			this._connectionLock = new object();
			this._reconnectEvent = new global::System.Threading.ManualResetEvent(false);
			global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Networking.ServiceProxy>.Instance.ServiceConnected += this.Instance_ServiceConnected;
			global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Networking.ServiceProxy>.Instance.ServiceDisconnected += this.Instance_ServiceDisconnected;
			global::Dratavo.Radium.Overlay.GameCommands.GameCommandEventArgs<global::Dratavo.Radium.Overlay.GameCommands.FriendsListCommand>.Received += new global::System.EventHandler<Dratavo.Radium.Overlay.GameCommands.GameCommandEventArgs<Dratavo.Radium.Overlay.GameCommands.FriendsListCommand>>(this.Instance_GameCommandReceived);
			// Called after the Received handler above is attached, so anything it delivers can
			// reach Instance_GameCommandReceived.
			global::Dratavo.Radium.Overlay.GameCommands.GameCommandEventArgs<global::Dratavo.Radium.Overlay.GameCommands.FriendsListCommand>.ProcessQueue();
			global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Voice.VoiceManager>.Instance.Connected += new global::System.EventHandler(this.VoiceManager_OnConnected);
			global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Voice.VoiceManager>.Instance.Disconnected += new global::System.EventHandler<Dratavo.Common.CEventArgs<Dratavo.Radium.Voice.VoiceManagerState>>(this.VoiceManager_OnDisconnected);
			// CallCommand becomes the handler for the registered key; CommandProcessor calls it
			// with the command text and a startup flag.
			global::Dratavo.Radium.Utilities.CommandProcessor.Register(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121292), new global::System.Action<string, bool>(this.CallCommand));
		}

		/// <summary>
		/// Ignores startup calls and null text. While not connected, it wraps the text in a Command
		/// and queues it for ProcessQueuedCommands; when connected it passes the lower-cased text
		/// straight to Voice.cwsHpvqOx2. Exceptions are logged, not rethrown.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void CallCommand(string command, bool startup)
		{
			try
			{
				if (!startup && command != null)
				{
					// The queued form prepends a fixed string to the text and keeps its original
					// case, while the immediate branch below sends the bare text lower-cased.
					global::Dratavo.Radium.Utilities.CommandProcessor.Command command2 = new global::Dratavo.Radium.Utilities.CommandProcessor.Command(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121304) + command, startup);
					if (!this.IsConnected)
					{
						this.queuedCommands.Enqueue(command2);
					}
					else
					{
						global::Dratavo.Radium.Desktop.Laguna.Voice.cwsHpvqOx2(command.ToLowerInvariant());
					}
				}
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
			}
		}

		/// <summary>
		/// Replays queued commands through CommandProcessor.RunCommand with startup set to false.
		/// Errors stop the drain and are logged; items not yet dequeued stay for the next Connect.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ProcessQueuedCommands()
		{
			try
			{
				// The count is taken once, so the loop runs at most that many times: with 3 queued
				// it dequeues at most 3, and anything enqueued during the drain waits for the next
				// Connect instead of extending this loop.
				int remaining = this.queuedCommands.Count;
				while (remaining-- > 0 && this.queuedCommands.Count != 0)
				{
					global::Dratavo.Radium.Utilities.CommandProcessor.Command command = null;
					// TryDequeue can fail if another thread emptied the queue between the Count
					// check and this call; the loop then stops.
					if (!this.queuedCommands.TryDequeue(out command))
					{
						break;
					}
					global::Dratavo.Radium.Utilities.CommandProcessor.RunCommand(command, false);
				}
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
			}
		}

		/// <summary>
		/// When voice connects, reports the tracked game's ID to the voice manager; with no tracked
		/// process nothing is reported.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void VoiceManager_OnConnected(object sender, global::System.EventArgs e)
		{
			try
			{
				global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs processEventArgs = this._watcher.CurrentProcess;
				if (processEventArgs != null)
				{
					global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Voice.VoiceManager>.Instance.ReportGameState(processEventArgs.Config.GameID);
				}
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
			}
		}

		/// <summary>
		/// When voice disconnects, ReportCurrentGame sets the voice manager's current game to the
		/// tracked game's ID, or 0 if none is tracked.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void VoiceManager_OnDisconnected(object sender, global::Dratavo.Common.CEventArgs<Dratavo.Radium.Voice.VoiceManagerState> e)
		{
			try
			{
				this._watcher.ReportCurrentGame();
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
			}
		}

		/// <summary>
		/// Turns a friends-list command from a game into identities: the player becomes a
		/// GameIdentity registered with GameIdentityManager, each friend becomes identity info
		/// carrying its region, and both are raised together through RaiseFriendHintsUpdated.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void Instance_GameCommandReceived(object sender, global::Dratavo.Radium.Overlay.GameCommands.GameCommandEventArgs<global::Dratavo.Radium.Overlay.GameCommands.FriendsListCommand> e)
		{
			try
			{
				// An empty friend array is treated like a missing one: a warning is logged and no
				// identity is registered or raised.
				if (e.Command == null || e.Command.Player == null || e.Command.Friends == null || e.Command.Friends.Length == 0)
				{
					global::Dratavo.Radium.Friends.FriendsManager.Logger.Warn(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121320), null);
				}
				else
				{
					global::Dratavo.Radium.Overlay.GameCommands.PlayerData player = e.Command.Player;
					// The display name fills both name arguments, and no region is passed for the
					// player, unlike the friends built below.
					global::Dratavo.Radium.Overlay.GameIdentity gameIdentity = new global::Dratavo.Radium.Overlay.GameIdentity(player.DisplayName, player.DisplayName, e.GameID, global::Dratavo.Friends.Enums.FriendPlatform.NONE, null, null, null, player.AvatarURL, null);
					global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Overlay.GameIdentityManager>.Instance.Add(gameIdentity);
					global::Dratavo.Radium.Desktop.Models.GameIdentity.GameIdentityInfo[] array = (from f in e.Command.Friends
					select new global::Dratavo.Radium.Overlay.GameIdentity(f.Username, f.Username, e.GameID, global::Dratavo.Friends.Enums.FriendPlatform.NONE, f.Region, null, null, f.AvatarURL, null).GetIdentityInfo()).ToArray<global::Dratavo.Radium.Desktop.Models.GameIdentity.GameIdentityInfo>();
					global::Dratavo.Radium.Desktop.Laguna.GameIdentity.RaiseFriendHintsUpdated(gameIdentity.GetIdentityInfo(), array);
				}
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
			}
		}

		/// <summary>
		/// Linear List.Contains, so the cost grows with the number of current friend IDs.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool IsExistingFriendSuggestion(global::System.Collections.Generic.List<int> currentFriendIDs, int id)
		{
			return currentFriendIDs.Contains(id);
		}

		/// <summary>
		/// Returns the same collection instance every time, so holders see later additions and the
		/// Clear done on disconnect.
		/// </summary>
		[global::Dratavo.Common.MirroredProperty]
		public global::Dratavo.Radium.Collections.KeyedItemObservableCollection<int, global::Dratavo.Radium.Friends.FriendSuggestion> SuggestedFriends
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this._suggestedFriends;
			}
		}

		/// <summary>
		/// Raises one property change and then UnreadConverationsUpdated, in that order.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void RefreshUnread()
		{
			this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121374));
			this.OnUnreadConverationsUpdated();
		}

		/// <summary>
		/// Connect can block for up to a second waiting on _connectionLock, so it is handed to
		/// TaskEx.TryRun instead of being called inline on the thread raising ServiceConnected.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void Instance_ServiceConnected(object sender, global::System.EventArgs e)
		{
			global::Dratavo.Common.Extensions.TaskEx.TryRun(new global::System.Action(this.Connect), null, null);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Shutdown()
		{
			this._watcher.Stop();
		}

		/// <summary>
		/// True only when no connect is in progress and Session reports a connection; CallCommand
		/// uses it to choose between sending and queueing.
		/// </summary>
		private bool IsConnected
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return !this._isConnecting && global::Dratavo.Radium.Desktop.Laguna.Session.IsConnected;
			}
		}

		/// <summary>
		/// Stops the watcher first, then marks the manager as not connected, clears suggestions,
		/// re-announces bound properties, logs a warning and backdates the last attempt by ten
		/// minutes.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void Instance_ServiceDisconnected(object sender, global::Dratavo.Common.CEventArgs<bool, string> e)
		{
			this._watcher.Stop();
			try
			{
				this._hasConnected = false;
				this.ClearFriendSuggestions();
				this.ResetProperties();
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Warn(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121416), null);
				this._lastConnectionAttempt = global::System.Environment.TickCount - 600000;
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
			}
		}

		/// <summary>
		/// Raises three property changes, then RefreshUnread raises a fourth along with
		/// UnreadConverationsUpdated.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ResetProperties()
		{
			this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121486));
			this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121516));
			this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(23088));
			this.RefreshUnread();
		}

		public global::System.TimeSpan CurrentServerOffset
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this._serverTime.Cw9fqTYB1B();
			}
		}

		public global::System.DateTime CurrentServerTime
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this._serverTime.Value;
			}
		}

		/// <summary>
		/// Write-only; SetField is given the same three property keys that
		/// _reconnectionTimer_Elapsed raises, so setting a new deadline refreshes the same bound
		/// countdown values.
		/// </summary>
		private int NextConnectionAttempt
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				base.SetField<int>(ref this._nextConnectionAttempt, value, new string[]
				{
					global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121556),
					global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121592),
					global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121638)
				});
			}
		}

		/// <summary>
		/// Milliseconds left until the deadline divided by 1000.0 and formatted: a deadline 2500 ms
		/// away gives 2.5 before formatting, and a passed deadline gives a negative value.
		/// </summary>
		[global::Dratavo.Common.MirroredProperty]
		public string ReconnectSeconds
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return ((double)(this._nextConnectionAttempt - global::System.Environment.TickCount) / 1000.0).ToString(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121700));
			}
		}

		/// <summary>
		/// Integer division truncates toward zero: 2500 ms left gives 2, and 1500 ms past the
		/// deadline gives -1 rather than -2.
		/// </summary>
		[global::Dratavo.Common.MirroredProperty]
		public int TotalReconnectSeconds
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				int result = (this._nextConnectionAttempt - global::System.Environment.TickCount) / 1000;
				return result;
			}
		}

		/// <summary>
		/// Returns the cached length while both the cache and the live remaining seconds are
		/// nonzero, otherwise re-caches the live value. Example: a first read with 30 seconds left
		/// caches 30, a later read with 12 left still returns 30, and once the remainder truncates
		/// to 0 the cache becomes 0 and the next read captures a fresh countdown.
		/// </summary>
		public int TotalReconnectDurationSeconds
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				int totalReconnectSeconds = this.TotalReconnectSeconds;
				if (totalReconnectSeconds != 0 && this._totalReconnectDurationSeconds != 0)
				{
					return this._totalReconnectDurationSeconds;
				}
				this._totalReconnectDurationSeconds = totalReconnectSeconds;
				return totalReconnectSeconds;
			}
		}

		/// <summary>
		/// Only re-announces the three countdown properties; their values are recomputed from
		/// TickCount on each read, so nothing is stored here.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void _reconnectionTimer_Elapsed(object sender, global::System.Timers.ElapsedEventArgs e)
		{
			this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121556));
			this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121592));
			this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121638));
		}

		public event global::System.EventHandler Connected;

		/// <summary>
		/// Has no body; disconnect handling is done in Instance_ServiceDisconnected.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Disconnect()
		{
		}

		/// <summary>
		/// Starts the process watcher under _connectionLock, then, whether or not Start succeeded,
		/// releases the lock, raises two property changes and replays queued commands.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void Connect()
		{
			if (!System.Threading.Monitor.TryEnter(this._connectionLock, 1000))
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Warn(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121718), null);
				return;
			}
			try
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Info(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121870), null);
				// An exception from Start is logged with a message; the finally block below still
				// runs.
				this._watcher.Start();
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121936), null);
			}
			finally
			{
				// The lock is released before the notifications and the command replay, so
				// property-change handlers and replayed commands never run while it is held.
				System.Threading.Monitor.Exit(this._connectionLock);
				this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(121516));
				this.OnPropertyChanged(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(23062));
				// Runs even when Start failed; replayed commands go back through CommandProcessor,
				// so while IsConnected is still false CallCommand may queue them again.
				this.ProcessQueuedCommands();
			}
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::Dratavo.Common.MirroredMethod]
		public void ManualReconnect()
		{
			this._reconnectEvent.Set();
		}

		/// <summary>
		/// The setter goes through SetField with a single property key.
		/// </summary>
		public string CurrentUserAvatarUrl
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this._currentUserAvatarUrl;
			}
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				base.SetField<string>(ref this._currentUserAvatarUrl, value, global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(122014));
			}
		}

		public event global::System.EventHandler RefreshFriendsList;

		/// <summary>
		/// The handler is copied to a local before the null check, so an unsubscribe on another
		/// thread between the check and the call cannot cause a null invocation; the same pattern
		/// is used by the raisers below.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnRefreshFriendsList()
		{
			global::System.EventHandler refreshFriendsList = this.RefreshFriendsList;
			if (refreshFriendsList != null)
			{
				refreshFriendsList(this, global::System.EventArgs.Empty);
			}
		}

		public event global::System.EventHandler UnreadConverationsUpdated;

		/// <summary>
		/// Passes null rather than EventArgs.Empty as the event arguments, so subscribers must not
		/// rely on e; a subscriber's exception is logged and not rethrown.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnUnreadConverationsUpdated()
		{
			try
			{
				global::System.EventHandler unreadConverationsUpdated = this.UnreadConverationsUpdated;
				if (unreadConverationsUpdated != null)
				{
					unreadConverationsUpdated(this, null);
				}
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
			}
		}

		[global::Dratavo.Common.MirroredEvent]
		public event global::System.EventHandler ConversationRead;

		/// <summary>
		/// Calls RefreshUnread first, so unread listeners fire before ConversationRead subscribers;
		/// it also passes null event arguments.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnConversationRead()
		{
			try
			{
				this.RefreshUnread();
				global::System.EventHandler conversationRead = this.ConversationRead;
				if (conversationRead != null)
				{
					conversationRead(this, null);
				}
			}
			catch (global::System.Exception ex)
			{
				global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
			}
		}

		public event global::System.EventHandler Calling;

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnCalling()
		{
			global::System.EventHandler calling = this.Calling;
			if (calling != null)
			{
				calling(this, global::System.EventArgs.Empty);
			}
		}

		public event global::System.EventHandler CallErrored;

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void OnCallErrored()
		{
			global::System.EventHandler callErrored = this.CallErrored;
			if (callErrored != null)
			{
				callErrored(this, global::System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// 0 when no game process is tracked, otherwise the current process's configured game ID.
		/// </summary>
		public int CurrentGameID
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs processEventArgs = this._watcher.CurrentProcess;
				if (processEventArgs == null)
				{
					return 0;
				}
				return processEventArgs.Config.GameID;
			}
		}

		/// <summary>
		/// GameStates.None when no game process is tracked.
		/// </summary>
		public global::Dratavo.Radium.Overlay.GameStates CurrentGameState
		{
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs processEventArgs = this._watcher.CurrentProcess;
				if (processEventArgs == null)
				{
					return global::Dratavo.Radium.Overlay.GameStates.None;
				}
				return processEventArgs.GameState;
			}
		}

		/// <summary>
		/// With a tracked game, sharing raises its ID and state and not sharing raises 0 and None.
		/// With no tracked game it returns early, so even share set to false raises nothing.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void ShareGameStatus(bool share)
		{
			global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs processEventArgs = this._watcher.CurrentProcess;
			if (processEventArgs == null)
			{
				return;
			}
			global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.ShareGame(share ? processEventArgs : null);
		}

		/// <summary>
		/// Invokes Wake only when a delegate is set; the field is read twice, so a concurrent reset
		/// between the check and the call can matter.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SignalWake()
		{
			if (this.Wake != null)
			{
				this.Wake();
			}
		}

		/// <summary>
		/// default(DateTime) is DateTime.MinValue, the earliest representable time, for both
		/// timestamps.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ClearFriendSuggestions()
		{
			this._suggestedFriends.Clear();
			this._lastSuggestionCheck = default(global::System.DateTime);
			this._lastSuggestionResponse = default(global::System.DateTime);
		}

		/// <summary>
		/// Static pass-through to CountryHelper.GetCountries.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::Dratavo.Common.MirroredMethod]
		public static global::System.Collections.Generic.List<global::Dratavo.Radium.Utilities.CountryHelper.Country> GetCountries()
		{
			return global::Dratavo.Radium.Utilities.CountryHelper.GetCountries();
		}

		/// <summary>
		/// Runs once before first use of the type. Logger logs at Info for the alpha level;
		/// UnreadLogger is set to Warn for both alpha and debug levels.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static FriendsManager()
		{
			global::Dratavo.Radium.Friends.FriendsManager.Logger = new global::Dratavo.Logging.LogCategory(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(122058))
			{
				AlphaLevel = global::Dratavo.Logging.LogLevel.Info
			};
			global::Dratavo.Radium.Friends.FriendsManager.UnreadLogger = new global::Dratavo.Logging.LogCategory(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(122076))
			{
				AlphaLevel = global::Dratavo.Logging.LogLevel.Warn,
				DebugLevel = global::Dratavo.Logging.LogLevel.Warn
			};
			global::Dratavo.Radium.Friends.FriendsManager.SuggestionCheckInterval = global::System.TimeSpan.FromDays(1.0);
			global::Dratavo.Radium.Friends.FriendsManager.SuggestionRetryInterval = global::System.TimeSpan.FromHours(1.0);
		}

		/// <summary>
		/// Pairs a selected Message array with a flag telling whether the source holds more than
		/// was selected.
		/// </summary>
		private struct MessageData
		{
			public global::Dratavo.SocketInterface.Message[] Messages
			{
				[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				get
				{
					return this._messages;
				}
				[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				private set
				{
					this._messages = value;
				}
			}

			/// <summary>
			/// A null array counts as 0, so Count is safe to read on a default-constructed value.
			/// </summary>
			public int Count
			{
				[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				get
				{
					if (this.Messages == null)
					{
						return 0;
					}
					return this.Messages.Length;
				}
			}

			public bool HasMore
			{
				[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				get
				{
					return this._hasMore;
				}
				[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				private set
				{
					this._hasMore = value;
				}
			}

			/// <summary>
			/// Here current is a total count. With null messages, HasMore is current &gt; 0;
			/// otherwise it is current greater than the number selected. Examples: current 50 with
			/// 20 messages gives true, current 20 with 20 gives false, and null messages with
			/// current 5 gives true with Count 0.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public static global::Dratavo.Radium.Friends.FriendsManager.MessageData Create<T>(int current, global::System.Collections.Generic.IEnumerable<T> messages, global::System.Func<T, global::Dratavo.SocketInterface.Message> selector)
			{
				global::Dratavo.Radium.Friends.FriendsManager.MessageData result = default(global::Dratavo.Radium.Friends.FriendsManager.MessageData);
				result.HasMore = current > 0;
				if (messages != null)
				{
					result.Messages = messages.Select(selector).ToArray<global::Dratavo.SocketInterface.Message>();
					result.HasMore = current > result.Messages.Length;
				}
				return result;
			}

			private global::Dratavo.SocketInterface.Message[] _messages;

			private bool _hasMore;
		}
		
		/// <summary>
		/// ProcessWatcher subclass that keeps started processes with a positive game ID in
		/// _processes and points _currentProcess at the most recently added one; every change to
		/// either is pushed on through UpdateCurrentGame or ReportProcess.
		/// </summary>
		private sealed class OpenFriendsWatcher : global::Dratavo.Radium.Overlay.Hooking.ProcessWatcher
		{
			public global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs CurrentProcess
			{
				[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
				get
				{
					return this._currentProcess;
				}
			}

			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public void ReportCurrentGame()
			{
				global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs processEventArgs = this._currentProcess;
				global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Voice.VoiceManager>.Instance.SetCurrentGame((processEventArgs != null) ? processEventArgs.Config.GameID : 0);
			}

			/// <summary>
			/// Processes with a game ID of 0 or less are ignored. Otherwise the process is added,
			/// made current and watched for state changes under _lock, and ReportProcess runs after
			/// the lock is released so the voice and desktop calls happen outside it.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public override void ProcessStarted(global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs process)
			{
				try
				{
					if (process.Config.GameID > 0)
					{
						using (this._lock.Enter(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(165188), 4764))
						{
							this._processes.Add(process);
							this._currentProcess = process;
							process.GameStateChanged += new global::System.EventHandler<global::Dratavo.Radium.Overlay.Hooking.PropertyChangedEventArgs<global::Dratavo.Radium.Overlay.GameStates>>(this.Process_GameStateChanged);
						}
						global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.ReportProcess(process);
					}
				}
				catch (global::System.Exception ex)
				{
					global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
				}
			}

			/// <summary>
			/// Only the current process's state changes are forwarded; changes from other tracked
			/// processes are dropped. The comparison with _currentProcess is made under _lock, and
			/// UpdateCurrentGame also runs while it is held here.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private void Process_GameStateChanged(object sender, global::Dratavo.Radium.Overlay.Hooking.PropertyChangedEventArgs<global::Dratavo.Radium.Overlay.GameStates> e)
			{
				try
				{
					using (this._lock.Enter(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(165188), 4784))
					{
						if (sender == this._currentProcess)
						{
							global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.UpdateCurrentGame(((global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs)sender).Config.GameID, e.NewValue);
						}
					}
				}
				catch (global::System.Exception ex)
				{
					global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
				}
			}

			/// <summary>
			/// Unsubscribes and removes the stopped process, then makes the last remaining entry
			/// current. Example: with A then B tracked and B current, stopping B makes A current
			/// and reports A's ID and state; stopping the only process reports 0 and None.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public override void ProcessStopped(global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs process)
			{
				try
				{
					global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs processEventArgs;
					using (this._lock.Enter(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(165188), 4805))
					{
						process.GameStateChanged -= new global::System.EventHandler<global::Dratavo.Radium.Overlay.Hooking.PropertyChangedEventArgs<global::Dratavo.Radium.Overlay.GameStates>>(this.Process_GameStateChanged);
						this._processes.Remove(process);
						// LastOrDefault returns null on an empty list, which sends the next branch
						// to the 0 and None report.
						this._currentProcess = (processEventArgs = this._processes.LastOrDefault<global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs>());
					}
					if (processEventArgs != null)
					{
						global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.UpdateCurrentGame(processEventArgs.Config.GameID, processEventArgs.GameState);
					}
					else
					{
						global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.UpdateCurrentGame(0, global::Dratavo.Radium.Overlay.GameStates.None);
					}
				}
				catch (global::System.Exception ex)
				{
					global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
				}
			}

			/// <summary>
			/// Batch form: each process with a positive game ID is added and watched, and whichever
			/// passes the filter last ends up current. Only that last one is reported, after the
			/// lock on _processes is released.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public override void ProcessStarted(global::System.Collections.Generic.IEnumerable<global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs> e)
			{
				try
				{
					global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs processEventArgs = null;
					lock (this._processes)
					{
						foreach (global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs current in from g in e
						where g.Config.GameID > 0
						select g)
						{
							this._processes.Add(current);
							this._currentProcess = (processEventArgs = current);
							current.GameStateChanged += new global::System.EventHandler<global::Dratavo.Radium.Overlay.Hooking.PropertyChangedEventArgs<global::Dratavo.Radium.Overlay.GameStates>>(this.Process_GameStateChanged);
						}
					}
					// Null when no process in e passed the filter, in which case nothing is
					// reported.
					if (processEventArgs != null)
					{
						global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.ReportProcess(processEventArgs);
					}
				}
				catch (global::System.Exception ex)
				{
					global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
				}
			}

			/// <summary>
			/// Batch form: unsubscribes from and clears every tracked process, not just those
			/// listed in e, and leaves no current process.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public override void ProcessStopped(global::System.Collections.Generic.IEnumerable<global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs> e)
			{
				try
				{
					global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs processEventArgs;
					using (this._lock.Enter(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(165188), 4862))
					{
						foreach (global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs current in this._processes)
						{
							current.GameStateChanged -= new global::System.EventHandler<global::Dratavo.Radium.Overlay.Hooking.PropertyChangedEventArgs<global::Dratavo.Radium.Overlay.GameStates>>(this.Process_GameStateChanged);
						}
						this._processes.Clear();
						processEventArgs = this._currentProcess;
						this._currentProcess = null;
					}
					// The 0 and None report is sent only if a game was current before the clear.
					if (processEventArgs != null)
					{
						global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.UpdateCurrentGame(0, global::Dratavo.Radium.Overlay.GameStates.None);
					}
				}
				catch (global::System.Exception ex)
				{
					global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
				}
			}

			/// <summary>
			/// Raises a game change only when the state is something other than None, but hands the
			/// game ID to the voice manager in every case.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private static void ReportProcess(global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs process)
			{
				if (process.GameState != global::Dratavo.Radium.Overlay.GameStates.None)
				{
					global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.UpdateCurrentGame(process.Config.GameID, process.GameState);
				}
				global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Voice.VoiceManager>.Instance.ReportGameState(process.Config.GameID);
			}

			/// <summary>
			/// IsInGame is true only for a positive ID. A negative ID is logged at debug level and
			/// goes no further; 0 is forwarded as no game, so (0, None) clears the game in the
			/// desktop layer and voice manager. Errors are logged here instead of reaching the
			/// watcher callbacks.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private static void UpdateCurrentGame(int gameID = 0, global::Dratavo.Radium.Overlay.GameStates gameState = global::Dratavo.Radium.Overlay.GameStates.None)
			{
				try
				{
					global::Dratavo.Radium.Voice.Audio.AudioManager.Instance.IsInGame = (gameID > 0);
					if (gameID < 0)
					{
						global::Dratavo.Radium.Friends.FriendsManager.Logger.Debug(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(165328), null);
					}
					else
					{
						global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.RaiseGameChanged(gameID, gameState);
						global::Dratavo.Common.Base.BaseSingleton<global::Dratavo.Radium.Voice.VoiceManager>.Instance.SetCurrentGame(gameID);
					}
				}
				catch (global::System.Exception ex)
				{
					global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
				}
			}

			/// <summary>
			/// A null process is announced as game 0 with state None.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public static void ShareGame(global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs process)
			{
				if (process != null)
				{
					global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.RaiseGameChanged(process.Config.GameID, process.GameState);
				}
				else
				{
					global::Dratavo.Radium.Friends.FriendsManager.OpenFriendsWatcher.RaiseGameChanged(0, global::Dratavo.Radium.Overlay.GameStates.None);
				}
			}

			/// <summary>
			/// Wraps the desktop notification so an exception from it is logged and does not reach
			/// the caller.
			/// </summary>
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			private static void RaiseGameChanged(int gameID = 0, global::Dratavo.Radium.Overlay.GameStates gameState = global::Dratavo.Radium.Overlay.GameStates.None)
			{
				try
				{
					global::Dratavo.Radium.Desktop.Laguna.Game.RaiseGameChanged(gameID, gameState);
				}
				catch (global::System.Exception ex)
				{
					global::Dratavo.Radium.Friends.FriendsManager.Logger.Error(ex, null, null);
				}
			}

			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public OpenFriendsWatcher()
			{
				this._processes = new global::System.Collections.Generic.List<global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs>();
				// The name and -1 passed here configure the SmartLock that guards _processes and
				// _currentProcess.
				this._lock = new global::Dratavo.Common.Threading.SmartLock(global::arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(165416), -1);
			}

			/// <summary>
			/// Tracked processes in the order they were added; the last entry becomes current when
			/// the current one stops.
			/// </summary>
			private readonly global::System.Collections.Generic.List<global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs> _processes;

			private readonly global::Dratavo.Common.Threading.SmartLock _lock;

			/// <summary>
			/// Read without taking _lock by CurrentProcess and ReportCurrentGame; it is written
			/// under the lock by the start and stop callbacks.
			/// </summary>
			private global::Dratavo.Radium.Overlay.Hooking.ProcessEventArgs _currentProcess;
		}
	}
}
