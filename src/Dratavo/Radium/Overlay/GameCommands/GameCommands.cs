/*
 * Carries game commands and overlay events between this process and injected game clients, and
 * watches per-game command files. GameCommandInterface turns typed event arguments into NorsaRex
 * messages and queues them on a GameCommandInterfaceServer. The server listens on a ProtoNetwork
 * socket and forwards each incoming message type to OverlayManager's Service. Incoming game
 * commands wait in a concurrent queue until ProcessQueue raises GameCommandRecieved for each one.
 * GameCommandProcessor creates one file watcher per configured directory and file name, and shares
 * each watcher among every process that points at that directory.
 */
namespace Dratavo.Radium.Overlay.GameCommands
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Security;
    using System.Security.Permissions;
    using Dratavo.Common.Base;
    using Dratavo.Common.Interface;
    using Dratavo.CloudServices;
    using Dratavo.Globalization;
    using Dratavo.Logging;
    using Networking;
    using NorsaRex.ClientAPI.ProtoMQ;
    using Dratavo.IO.Hashing;
    using Dratavo.Radium.Overlay.Hooking;
    using System.Runtime.Serialization;
    using Dratavo.AddOn;
    using Dratavo.Common.IO;

    /// <summary>
    /// Plain rectangle that serialises as a data contract. TriggerEvent copies it field by field
    /// into a NorsaRex.RectData.
    /// </summary>
    [DataContract]
    public class RectData
    {
        [DataMember]
        public float X { get; set; }
        [DataMember]
        public float Y { get; set; }
        [DataMember]
        public float Width { get; set; }
        [DataMember]
        public float Height { get; set; }
    }

    /// <summary>
    /// Singleton front end for the client server. Events go out through TriggerEvent, and commands
    /// come in through Enqueue and ProcessQueue.
    /// </summary>
    public class GameCommandInterface : BaseSingleton<GameCommandInterface>
    {
        private readonly GameCommandInterfaceServer _api;
        /// <summary>
        /// Concurrent, so Enqueue may run on any thread while ProcessQueue drains the queue on
        /// another.
        /// </summary>
        private readonly ConcurrentQueue<GameCommandEventArgs<GameCommand>> _queue;
        public event EventHandler<GameCommandEventArgs<GameCommand>> GameCommandRecieved;

        public void Initialize()
        {
        }

        public GameCommandInterface()
        {
            _api = new GameCommandInterfaceServer();
            _queue = new ConcurrentQueue<GameCommandEventArgs<GameCommand>>();
        }

        public void AddClient(int pid)
        {
            _api.AddClient(pid);
        }

        public void RemoveClient(int pid)
        {
            _api.RemoveClient(pid);
        }

        public void Enqueue(GameCommandEventArgs<GameCommand> args)
        {
            _queue.Enqueue(args);
        }

        /// <summary>
        /// Drains the queue and raises GameCommandRecieved once per item, in arrival order. If
        /// nothing has subscribed, it returns before dequeuing, so the items stay queued for a
        /// later call.
        /// </summary>
        public void ProcessQueue()
        {
            // Takes the delegate once so that subscribers added or removed during the loop do not
            // change this pass.
            var handler = GameCommandRecieved;
            if (handler == null) return;
            GameCommandEventArgs<GameCommand> eventData;
            while (_queue.TryDequeue(out eventData))
            {
                try
                {
                    // There is no sender object, so null is passed and handlers must rely only on
                    // the event arguments.
                    handler(null, eventData);
                }
                catch (Exception e)
                {
                    // A failing handler is logged and the loop continues, so one bad command does
                    // not strand the rest of the queue.
                    Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Picks a NorsaRex message type from the runtime type of arg and queues it for the
        /// clients. The branches are checked in order, and an arg that matches none of them queues
        /// nothing. For example, a boxed double is not a float here, so it sends nothing.
        /// </summary>
        public void TriggerEvent(string eventName, object arg, int gameId = 0, int processId = 0)
        {
            try
            {
                Logger.Trace(eventName, arg);
                // Null becomes an event with a name and no argument.
                if (arg == null)
                {
                    _api.QueueMessage(new NorsaRex.TriggerSingleEvent
                    {
                        eventName = eventName
                    });
                }
                else if (arg is String)
                {
                    _api.QueueMessage(new NorsaRex.TriggerStringEvent
                    {
                        eventName = eventName,
                        arg = (String)arg
                    });
                }
                else if (arg is String[])
                {
                    var message = new NorsaRex.TriggerStringArrayEvent
                    {
                        eventName = eventName,
                    };
                    // The array's strings are appended to the message's own list rather than
                    // assigned to it. A null array throws here and ends in the warning below.
                    message.arg.AddRange((String[])arg);

                    _api.QueueMessage(message);
                }
                else if (arg is Boolean)
                {
                    _api.QueueMessage(new NorsaRex.TriggerBoolEvent
                    {
                        eventName = eventName,
                        value = (bool)arg
                    });
                }
                else if (arg is float)
                {
                    _api.QueueMessage(new NorsaRex.TriggerFloatEvent
                    {
                        eventName = eventName,
                        value = (float)arg
                    });
                }
                else if (arg is AutoMatchData)
                {
                    var automatch = (AutoMatchData)arg;
                    var message = new NorsaRex.TriggerAutoMatchEvent
                    {
                        eventName = eventName,
                        arg = new NorsaRex.AutoMatchData
                        {
                            IsAutomatched = automatch.IsAutomatched,
                            PlayerCount = automatch.PlayerCount,
                            SessionID = automatch.SessionID,
                            ShowUnmatched = automatch.ShowUnmatched,
                        },
                    };
                    // The check-in list is copied after the object initializer, into the nested
                    // AutoMatchData's list.
                    message.arg.CheckInList.AddRange(automatch.CheckInList);

                    _api.QueueMessage(message);
                }
                else if (arg is VoiceUserEventData)
                {
                    var user = (VoiceUserEventData)arg;
                    _api.QueueMessage(new NorsaRex.TriggerEvent
                    {
                        eventName = eventName,
                        arg = new NorsaRex.VoiceUserEventData
                        {
                            AvatarUrl = user.AvatarUrl,
                            DisplayName = user.DisplayName,
                            Id = user.Id,
                            InGameName = user.InGameName,
                            InGameRegion = user.InGameRegion,
                            IsMuted = user.IsMuted,
                            IsTalking = user.IsTalking,
                            Volume = user.Volume
                        }
                    });
                }
                else if (arg is VoiceUserEventData[])
                {
                    // Each voice user is copied into a new NorsaRex.VoiceUserEventData in array
                    // order, and all of them go out as one message. An empty array still sends a
                    // message with an empty list.
                    var messasge = new NorsaRex.TriggerEventArray
                    {
                        eventName = eventName,
                    };
                    foreach (var user in (VoiceUserEventData[])arg)
                    {
                        messasge.arg.Add(new NorsaRex.VoiceUserEventData
                        {
                            AvatarUrl = user.AvatarUrl,
                            DisplayName = user.DisplayName,
                            Id = user.Id,
                            InGameName = user.InGameName,
                            InGameRegion = user.InGameRegion,
                            IsMuted = user.IsMuted,
                            IsTalking = user.IsTalking,
                            Volume = user.Volume
                        });
                    }
                    _api.QueueMessage(messasge);
                }
                else if (arg is RectData)
                {
                    var rect = (RectData)arg;
                    var message = new NorsaRex.TriggerRectEvent
                    {
                        eventName = eventName,
                        rect = new NorsaRex.RectData
                        {
                            X = rect.X,
                            Y = rect.Y,
                            Height = rect.Height,
                            Width = rect.Width,
                        },
                    };

                    _api.QueueMessage(message);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or queuing the message is logged as a warning with
                // the event name and argument and is not rethrown to the caller.
                Logger.Warn(ex, "Cannot trigger Event " + eventName, arg);
            }
        }
    }

    /// <summary>
    /// Server side of the NorsaRex client API. Each incoming message is dispatched, and each
    /// override below copies that message's fields into a call on OverlayManager.Instance.Service.
    /// </summary>
    public class GameCommandInterfaceServer : NorsaRex.ClientAPI.Implementation
    {
        public GameCommandInterfaceServer()
        {
            // The socket is created and subscribed before any client is added, so messages from
            // the first client already reach OnMessageReceived.
            socket = new ProtoNetwork();
            socket.MessageReceived += OnMessageReceived;
        }

        public void AddClient(int pid)
        {
            socket.AddClient(pid);
        }

        public void RemoveClient(int pid)
        {
            socket.RemoveClient(pid);
        }

        private void OnMessageReceived(object sender, MessageNotificationArgs e)
        {
            try
            {
                // Dispatch comes from the base class. Exceptions from it or from any handler are
                // caught and logged here, so they do not reach the socket's event loop.
                Dispatch(e.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error in OnMessageReceived");
            }
        }

        /// <summary>
        /// A game client announces itself with its id, name, bitness and game name.
        /// </summary>
        public override void OnRegister(Message message, NorsaRex.Register register)
        {
            OverlayManager.Instance.Service.Register(register.id, register.name, register.is64bit, register.gameName);
        }

        public override void OnDebugMessage(Message message, NorsaRex.DebugMessage debugMessage)
        {
            OverlayManager.Instance.Service.DebugMessage(debugMessage.processId, debugMessage.message);
        }

        public override void OnDisconnect(Message message, NorsaRex.Disconnect disconnect)
        {
            OverlayManager.Instance.Service.Disconnect();
        }

        public override void OnRequestEvent(Message message, NorsaRex.RequestEvent requestEvent)
        {
            OverlayManager.Instance.Service.RequestEvent(requestEvent.processId, requestEvent.command);
        }

        public override void OnSendCommand(Message message, NorsaRex.SendCommand sendCommand)
        {
            OverlayManager.Instance.Service.SendCommand(sendCommand.processId, sendCommand.command, sendCommand.value);
        }

        public override void OnSendFileSystemEvent(Message message, NorsaRex.SendFileSystemEvent sendFileSystemEvent)
        {
            OverlayManager.Instance.Service.SendFileSystemEvent(sendFileSystemEvent.processId, new InternalFileSystemEventData
            {
                ChangeType = sendFileSystemEvent.arg.ChangeType,
                FullPath = sendFileSystemEvent.arg.FullPath
            });
        }

        public override void OnSendAutoMatchEvent(Message message, NorsaRex.SendAutoMatchEvent sendAutoMatchEvent)
        {
            OverlayManager.Instance.Service.SendAutoMatchEvent(sendAutoMatchEvent.processId, new AutoMatchArgs
            {
                GameID = sendAutoMatchEvent.arg.GameID,
                Hash = sendAutoMatchEvent.arg.Hash,
                OriginalString = sendAutoMatchEvent.arg.OriginalString,
                PlayerCount = sendAutoMatchEvent.arg.PlayerCount
            });
        }

        public override void OnAutoMatchUserResponse(Message message, NorsaRex.AutoMatchUserResponse autoMatchUserResponse)
        {
            OverlayManager.Instance.Service.AutoMatchUserResponse(autoMatchUserResponse.processId, autoMatchUserResponse.gameId, autoMatchUserResponse.userChoice);
        }

        public override void OnSendGameFriendsList(Message message, NorsaRex.SendGameFriendsList sendGameFriendsList)
        {
            // An empty server string is stored as null. Friends is a lazy Select over the incoming
            // list, so the GameFriend objects are built only when the receiver enumerates it.
            OverlayManager.Instance.Service.SendGameFriendsList(sendGameFriendsList.processId, sendGameFriendsList.gameId, new GameFriendsList
            {
                CurrentIdentityAvatar = sendGameFriendsList.friendsList.CurrentIdentityAvatar,
                CurrentIdentityName = sendGameFriendsList.friendsList.CurrentIdentityName,
                CurrentIdentityRegion = sendGameFriendsList.friendsList.CurrentIdentityRegion,
                CurrentIdentitySearchTerm = sendGameFriendsList.friendsList.CurrentIdentitySearchTerm,
                CurrentIdentityServer = String.IsNullOrEmpty(sendGameFriendsList.friendsList.CurrentIdentityServer) ? null : sendGameFriendsList.friendsList.CurrentIdentityServer,
                Friends = sendGameFriendsList.friendsList.Friends.Select(x => new GameFriend
                {
                    ID = x.ID,
                    Name = x.Name,
                    SearchTerm = x.SearchTerm,
                    Groups = x.Groups
                })
            });
        }

        public override void OnSendError(Message message, NorsaRex.SendError sendError)
        {
            OverlayManager.Instance.Service.SendError(sendError.processId, sendError.errorType, sendError.message);
        }

        public override void OnSendUserCommand(Message message, NorsaRex.SendUserCommand sendUserCommand)
        {
            OverlayManager.Instance.Service.SendUserCommand(sendUserCommand.processId, sendUserCommand.command, sendUserCommand.userId, sendUserCommand.value);
        }
    }

    public class GameCommandProcessor : BaseSingleton<GameCommandProcessor>
    {
        /// <summary>
        /// Log category shared with every watcher through BaseGameCommandWatcher.Logger.
        /// </summary>
        internal static readonly LogCategory Log = new LogCategory("GameCommands");

        private readonly Dictionary<string, BaseGameCommandWatcher> _watchers;
        private delegate BaseGameCommandWatcher WatcherFactory(ProcessEventArgs e, string path, string file);
        /// <summary>
        /// Maps each command file name to the factory for its watcher type. Every configured
        /// directory gets one watcher per entry here: user.ini for GameCommand and friends.ini for
        /// FriendsListCommand.
        /// </summary>
        private static readonly Dictionary<string, WatcherFactory> WatcherFactories = new Dictionary<string, WatcherFactory> { { "user.ini", CreateWatcher<GameCommand> }, { "friends.ini", CreateWatcher<FriendsListCommand> } };

        /// <summary>
        /// Builds a typed watcher for one file in one directory, using the game id and process from
        /// the event arguments.
        /// </summary>
        private static BaseGameCommandWatcher CreateWatcher<T>(ProcessEventArgs a, String b, String c) where T : class
        {
            return new GameCommandWatcher<T>(a.Config.GameID, a.Process, b, c);
        }

        /// <summary>
        /// For each configured path, the path is expanded against the game executable's folder and
        /// the directory is created if possible. For each command file name, the process id is then
        /// added to any existing watcher for that full path. A new watcher is created only when
        /// there is none yet and the directory exists.
        /// </summary>
        public void StartWatching(ProcessEventArgs e)
        {
            if (e.Config.GameCommandPaths != null)
            {
                foreach (var path in e.Config.GameCommandPaths)
                {
                    try
                    {
                        var home = Path.GetDirectoryName(e.Process.MainModuleFileName);
                        var expandedPath = ExpandSpecialFolders(path, home);

                        try
                        {
                            // A failure here is only logged. The Directory.Exists check below then
                            // decides whether a watcher can still be created.
                            Directory.CreateDirectory(expandedPath);
                        }
                        catch (Exception ex)
                        {
                            Log.Warn(ex, "Unable to ensure FenlaLia data path exists at " + expandedPath);
                        }

                        foreach (var kvp in WatcherFactories)
                        {
                            var fullPath = Path.Combine(expandedPath, kvp.Key);
                            BaseGameCommandWatcher bgcw;

                            // Keys are full file paths compared with the default, case-sensitive
                            // comparer, so two spellings of one path get separate watchers.
                            if (_watchers.TryGetValue(fullPath, out bgcw))
                            {
                                bgcw.Add(e.Process.Id);
                            }
                            else if (Directory.Exists(expandedPath))
                            {
                                // A failure for one configured path is caught by the outer
                                // handler, so the remaining paths are still processed.
                                _watchers.Add(fullPath, kvp.Value(e, expandedPath, kvp.Key));
                                Log.Info("Watching " + fullPath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors StartWatching. It rebuilds the same full paths, removes this process from each
        /// watcher, and disposes and forgets a watcher once no process ids remain.
        /// </summary>
        public void StopWatching(ProcessEventArgs e)
        {
            if (e.Config.GameCommandPaths != null)
            {
                foreach (var path in e.Config.GameCommandPaths)
                {
                    try
                    {
                        var home = Path.GetDirectoryName(e.Process.MainModuleFileName);
                        var expandedPath = ExpandSpecialFolders(path, home);

                        foreach (var kvp in WatcherFactories)
                        {
                            var fullPath = Path.Combine(expandedPath, kvp.Key);
                            BaseGameCommandWatcher bgcw;
                            if (_watchers.TryGetValue(fullPath, out bgcw))
                            {
                                // List.Remove drops one occurrence. A pid added twice, because two
                                // configured paths expand to the same directory, is removed twice
                                // because the same paths are walked again.
                                bgcw.Remove(e.Process.Id);
                                if (!bgcw.IsWatching)
                                {
                                    _watchers.Remove(fullPath);
                                    bgcw.Dispose();
                                    Log.Info("Stop watching " + fullPath);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces a leading %Name% with the path of the Environment.SpecialFolder that has that
        /// name, compared case-insensitively. When home is given, it replaces a leading ~ with
        /// home. Any other path is returned unchanged.
        /// </summary>
        public static string ExpandSpecialFolders(string path, string home = null)
        {
            if (path.StartsWith("%"))
            {
                var end = path.IndexOf('%', 1);
                Environment.SpecialFolder special;
                // For example, in "%ApplicationData%\Game" the closing % is at index 16, so
                // "ApplicationData" is parsed, and the result is that folder followed by "\Game".
                // If there is no closing % or the name is unknown, the path stays as given.
                if (end > 0 && Enum.TryParse(path.Substring(1, end - 1), true, out special))
                {
                    path = Environment.GetFolderPath(special) + path.Substring(end + 1);
                }
            }
            else if (home != null && path.StartsWith("~"))
            {
                // Only the tilde is replaced. For example, "~\cmds" with home "C:\G" becomes
                // "C:\G\cmds".
                path = home + path.Substring(1);
            }
            return path;
        }

        public GameCommandProcessor()
        {
            _watchers = new Dictionary<string, BaseGameCommandWatcher>();
        }
    }

    /// <summary>
    /// File watcher that also counts the game processes using it. The processor disposes it once
    /// that count reaches zero.
    /// </summary>
    public abstract class BaseGameCommandWatcher : BaseFileWatcher
    {
        protected static readonly LogCategory Logger = GameCommandProcessor.Log;
        /// <summary>
        /// This is a list rather than a set, so the same pid can appear more than once. IsWatching
        /// stays true until every copy is removed.
        /// </summary>
        private readonly List<int> _processIds;
        public bool IsWatching { get { return _processIds.Count > 0; } }

        /// <summary>
        /// Watches a single file name in the top level of the directory and reacts only to Changed
        /// notifications.
        /// </summary>
        protected BaseGameCommandWatcher(String path, String fileName)
            : base(path, fileName, SearchOption.TopDirectoryOnly, WatcherChangeTypes.Changed)
        {
            _processIds = new List<int>();
        }

        public void Add(int pid)
        {
            _processIds.Add(pid);
        }

        public void Remove(int pid)
        {
            _processIds.Remove(pid);
        }
    }
}
