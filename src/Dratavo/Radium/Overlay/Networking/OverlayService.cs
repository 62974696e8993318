/*
 * Serves overlay processes as a single shared WCF duplex service and relays each call they make to
 * an event raised in the host, logging and swallowing any exception. Register looks up the
 * caller's process, takes a callback channel where needed, keeps non-native clients in Clients and
 * raises OnConnect, while a faulted channel later raises OnDisconnect. File system events go
 * through a per-process delegate table guarded by its own lock. Champion-select data is reduced to
 * a team key, dropped if it repeats the last one, hashed and raised as an auto-match event.
 * Friends lists become a game identity plus friend hints.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Dratavo.Common.Base;
using Dratavo.Common.Models;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Desktop.Enums;
using Dratavo.Radium.Desktop.Laguna;
using Dratavo.Radium.Desktop.Models.GameIdentity;
using Dratavo.Radium.Overlay.Hooking;
using Dratavo.Friends.Enums;
using Dratavo.Hashing;

namespace Dratavo.Radium.Overlay.Networking
{
    /// <summary>
    /// One instance with ConcurrencyMode.Multiple serves every call at once, so Clients,
    /// _fileWatchers and _lastUniqueIdentifier can be reached from several threads together;
    /// UseSynchronizationContext = false keeps calls from being posted to the host's context.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, AddressFilterMode = AddressFilterMode.Exact)]
    public class OverlayService : IOverlayService
    {
        /// <summary>
        /// One entry per registered process that is known to ProcessManager and not natively
        /// injected, paired with its callback channel.
        /// </summary>
        internal List<OverlayClient> Clients = new List<OverlayClient>();
        private SynchronizationContext _context;
        /// <summary>
        /// Key of the team for which an auto-match event was last raised, used to drop repeats of
        /// the same champion-select state.
        /// </summary>
        private string _lastUniqueIdentifier;

        public SynchronizationContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        /// <summary>
        /// The context is only stored and exposed through Context; the service behaviour does not
        /// use it to dispatch calls.
        /// </summary>
        public OverlayService(SynchronizationContext context)
        {
            Context = context;
        }

        #region Events

        public event EventHandler<OverlayClientEventArgs> OnConnect;
        public event EventHandler<OverlayClientEventArgs> OnDisconnect;
        public event OnClientMessageHandler OnClientMessage;
        public event OnCommandEventHandler OnCommand;
        public event OnUserCommandEventHandler OnUserCommand;
        public event OnAutoMatchHandler OnAutoMatch;
        public event OnAutoMatchUserResponseHandler OnAutoMatchUserResponse;
        public event OnOverlayErrorHandler OnOverlayError;

        /// <summary>
        /// Always returns an empty RegisterResponse, even when the lookup or a handler throws,
        /// because the catch only logs.
        /// </summary>
        public RegisterResponse Register(int id, string name, bool is64bit, string gameName)
        {
            try
            {
                var process = BaseSingleton<ProcessManager>.Instance[id];

                IOverlayServiceCallback callback = null;
                // An unknown process also gets a callback channel with the Faulted hook, but the
                // code below gives it no Clients entry; a native-injection process gets neither,
                // so OnConnect then carries a null callback.
                if (process == null || !process.Config.NativeInjection)
                {
                    callback = OperationContext.Current.GetCallbackChannel<IOverlayServiceCallback>();
                    ((ICommunicationObject)callback).Faulted += OverlayService_Faulted;
                }

                if (process != null)
                {
                    if (!process.Config.NativeInjection)
                    {
                        // Clients is a plain list, so adds from concurrent calls take its lock.
                        lock (Clients)
                        {
                            Clients.Add(new OverlayClient(process, callback));
                        }
                    }

                    Logger.Debug("Overlay.Register", new { id, name, is64Bit = is64bit, gameName });
                }
                else
                {
                    Logger.Warn("Overlay.Register.Unknown", new { id, name, is64Bit = is64bit, gameName });
                }

                // Copying the event to a local before the null check keeps a concurrent
                // unsubscribe from leaving a null delegate between check and call; every relay
                // method below does the same.
                var connectHandler = OnConnect;
                if (connectHandler != null)
                {
                    connectHandler(this, new OverlayClientEventArgs(callback));
                }
            }
            catch (Exception ex)
            {
                // Logging instead of rethrowing means the overlay gets a normal reply rather than
                // a service fault.
                Logger.Error(ex);
            }

            return new RegisterResponse();
        }

        /// <summary>
        /// The sender is the faulted callback channel itself, so OnDisconnect receives the same
        /// object OnConnect was given and handlers can match the two.
        /// </summary>
        void OverlayService_Faulted(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Faulted", null);
                var disconnectHandler = OnDisconnect;
                if (disconnectHandler != null)
                {
                    disconnectHandler(this, new OverlayClientEventArgs((IOverlayServiceCallback)sender));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Raises OnCommand with a null value, which is how handlers tell a bare request from
        /// SendCommand with a value.
        /// </summary>
        public void RequestEvent(int processId, string command)
        {
            try
            {
                var commandHandler = OnCommand;
                if (commandHandler != null)
                {
                    commandHandler(processId, command, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void SendCommand(int processId, string command, string value)
        {
            try
            {
                var commandHandler = OnCommand;
                if (commandHandler != null)
                {
                    commandHandler(processId, command, value);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Same relay as SendCommand, with a target user id passed through to OnUserCommand.
        /// </summary>
        public void SendUserCommand(int processId, string command, int userId, string value)
        {
            try
            {
                var commandHandler = OnUserCommand;
                if (commandHandler != null)
                {
                    commandHandler(processId, command, userId, value);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Maps a process id to one multicast delegate holding every handler watching that process;
        /// a missing key means no watchers.
        /// </summary>
        private readonly Dictionary<int, EventHandler<FileSystemEventArgs>> _fileWatchers = new Dictionary<int, EventHandler<FileSystemEventArgs>>();
        private readonly SmartLock _fileWatchersLock = new SmartLock("OverlayService.FileWatchers", -1);

        public void AddFileWatcher(int processId, EventHandler<FileSystemEventArgs> handler)
        {
            using (_fileWatchersLock.Enter("OverlayService::AddFileWatcher"))
            {
                EventHandler<FileSystemEventArgs> currentHandler;
                // Delegate.Combine appends, so a handler added twice is in the list twice and runs
                // twice per event.
                if (_fileWatchers.TryGetValue(processId, out currentHandler))
                {
                    handler = (EventHandler<FileSystemEventArgs>)Delegate.Combine(currentHandler, handler);
                }
                _fileWatchers[processId] = handler;
            }
        }

        public void RemoveFileWatcher(int processId, EventHandler<FileSystemEventArgs> handler)
        {
            using (_fileWatchersLock.Enter("OverlayService::AddFileWatcher"))
            {
                EventHandler<FileSystemEventArgs> currentHandler;
                if (_fileWatchers.TryGetValue(processId, out currentHandler))
                {
                    // If the stored delegate equals the one passed in, the whole entry is cleared
                    // without calling the remove operator.
                    if (currentHandler == handler)
                    {
                        currentHandler = null;
                    }
                    else if (currentHandler != null)
                    {
                        // Removing a handler that is not in the list leaves the delegate
                        // unchanged, so the entry stays as it was.
                        currentHandler -= handler;
                        if (currentHandler.GetInvocationList().Length == 0)
                            currentHandler = null;
                    }

                    // Dropping empty entries keeps the rule that a missing key means nobody is
                    // watching.
                    if (currentHandler == null)
                        _fileWatchers.Remove(processId);
                    else
                        _fileWatchers[processId] = currentHandler;
                }
            }
        }

        public void SendFileSystemEvent(int processId, InternalFileSystemEventData arg)
        {
            try
            {
                EventHandler<FileSystemEventArgs> fileSystemEventHandler;

                // Only the lookup is done under the lock; the delegate is immutable, so it can be
                // invoked afterward without holding the lock while handlers run.
                using (_fileWatchersLock.Enter("OverlayService::AddFileWatcher"))
                {
                    _fileWatchers.TryGetValue(processId, out fileSystemEventHandler);
                }

                if (fileSystemEventHandler != null)
                {
                    // We cannot easily serialize FileSystemEventArgs because it doesn't express a data contract.
                    // So we have to pull out the dir name and file name from our source variable and create a new object.
                    var dirNameForEvent = Path.GetDirectoryName(arg.FullPath);
                    // GetDirectoryName returns null for a root path such as "C:\", so such events
                    // are dropped; "C:\games\a.log" becomes directory "C:\games" and name "a.log".
                    if(dirNameForEvent == null)
                    {
                        return;
                    }

                    fileSystemEventHandler(this, new FileSystemEventArgs(arg.ChangeType, dirNameForEvent, Path.GetFileName(arg.FullPath)));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Relays an error the overlay reports to OnOverlayError.
        /// </summary>
        public void SendError(int processId, string errorType, string message)
        {
            try
            {
                var errorHandler = OnOverlayError;
                if (errorHandler != null)
                {
                    errorHandler(processId, errorType, message);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Relays the user's answer to an auto-match prompt, keyed by process and session, to
        /// OnAutoMatchUserResponse.
        /// </summary>
        public void AutoMatchUserResponse(int processId, long sessionId, AutoMatchResponseChoice userChoice)
        {
            try
            {
                var autoMatchResponseHandler = OnAutoMatchUserResponse;

                if (autoMatchResponseHandler != null)
                {
                    autoMatchResponseHandler(processId, sessionId, userChoice);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void SendAutoMatchEvent(int processId, AutoMatchArgs arg)
        {
            try
            {
                var autoMatchEventHandler = OnAutoMatch;
                if (autoMatchEventHandler != null)
                {
                    autoMatchEventHandler(processId, arg);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Teams of fewer than two non-bot players raise nothing, and bots still count toward the
        /// key below but not toward PlayerCount.
        /// </summary>
        public void SendChampionSelectEvent(int processId, ChampionSelectEventData arg)
        {
            try
            {
                // Nobody else is on a team so no need for us to get involved.
                if (0 == arg.TeamId || null == arg.AllPlayers)
                {
                    return;
                }

                // Let's grab all the players on this team so we only generate once per team.
                List<PlayerEventData> onTeamList = arg.AllPlayers.Where((p) => { return p.TeamId == arg.TeamId; }).ToList();

                // Find out how many of the players are real players (not bots).
                int countRealPlayers = onTeamList.Count((p) => { return !p.IsBot; });

                // We cannot request a match properly if there's only one real player (because there's nobody to play with)
                if (countRealPlayers <= 1)
                {
                    return;
                }

                // Names are ordered by their lower-case form but joined as written, with no
                // separator; team 100, room "r", password "p" and players "bob", "Al" give
                // "100-r-p-Albob".
                string uniqueIdentifier = string.Format("{0}-{1}-{2}-{3}", arg.TeamId, arg.RoomName, arg.RoomPassword, string.Join("", onTeamList.Select(e => e.SummonerName).OrderBy(x => x.ToLowerInvariant()).ToArray()));
                // Only the immediately previous key is compared, so two teams alternating would
                // each raise an event every time.
                if (_lastUniqueIdentifier == uniqueIdentifier)
                {
                    return;
                }
                _lastUniqueIdentifier = uniqueIdentifier;

                // The hash is computed over the same key string that is sent as OriginalString,
                // and GameID is a fixed value.
                AutoMatchArgs amArg = new AutoMatchArgs()
                {
                    GameID = 341,
                    Hash = MurmurHash2.ComputeHash(uniqueIdentifier, false),
                    OriginalString = uniqueIdentifier,
                    PlayerCount = countRealPlayers
                };

                // Routing through SendAutoMatchEvent delivers this to OnAutoMatch the same way as
                // an event the overlay sends directly.
                SendAutoMatchEvent(processId, amArg);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void SendGameFriendsList(int processId, int gameID, GameFriendsList friendsList)
        {
            try
            {
                // We cannot advance unless the friends list region is known.
                string region = friendsList.CurrentIdentityRegion;
                // Without a region from the friends list, the game behaviour's InGameRegion is
                // used; if that is also null the list is logged and dropped.
                if (region == null)
                {
                    // Fallback to using GameBehavior InGameRegion for the friend list
                    IGameBehavior gameBehavior = BaseSingleton<GameBehaviorManager>.Instance[gameID];
                    Logger.Warn("SendGameFriendsList.FallbackToGameBehavior", gameBehavior);

                    region = gameBehavior.InGameRegion;
                    if (region == null)
                    {
                        // We have got a friends list that we don't know what region to put it in.
                        Logger.Error("SendGameFriendsList.UnknownRegion", friendsList);
                        return;
                    }
                }

                // The user's own identity is stamped with the current UTC time and built from the
                // friends list's current-identity fields.
                var identity = new GameIdentity(friendsList.CurrentIdentityName, friendsList.CurrentIdentitySearchTerm, gameID, FriendPlatform.None, region, friendsList.CurrentIdentityServer, null, friendsList.CurrentIdentityAvatar, null, true, DateTime.UtcNow);

                // Each friend becomes a GameIdentity with status New, sharing the user's region
                // and current server; only its identity info is kept as a hint.
                GameIdentityInfo[] friendHints = friendsList.Friends.Select((p) =>
                {
                    string searchTerm = p.SearchTerm;
                    string name = p.Name;
                    // The friend's search term is passed in the same constructor position where
                    // the user's identity passes its own search term.
                    string server = searchTerm;
                    int friendsGameID = gameID;
                    FriendPlatform platform = FriendPlatform.None;
                    GameIdentityStatus statusId = GameIdentityStatus.New;
                    GameIdentity generatedFriend = new GameIdentity(name, server, friendsGameID, platform, region, friendsList.CurrentIdentityServer, null, null, null, null, null, statusId);
                    return generatedFriend.GetIdentityInfo();
                }).ToArray();

                // The user's identity is added to the manager before the friend hints are raised
                // with its info.
                BaseSingleton<GameIdentityManager>.Instance.Add(identity);
                GameIdentity.RaiseFriendHintsUpdated(identity.GetIdentityInfo(), friendHints);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Relays a free-form message from the overlay to OnClientMessage.
        /// </summary>
        public void DebugMessage(int processId, string message)
        {
            try
            {
                var clientMessageHandler = OnClientMessage;
                if (clientMessageHandler != null)
                {
                    clientMessageHandler(processId, message);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Accepts the call without doing anything here; in this class, OnDisconnect is raised only
        /// from a faulted callback channel.
        /// </summary>
        public void Disconnect()
        {
        }

        #endregion Events
    }
}
