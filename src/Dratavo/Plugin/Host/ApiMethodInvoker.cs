/*
 * Receives raw JSON method-call text for a client session, checks its API key, and routes it by
 * name to a private handler found by reflection. Each handler unpacks positional arguments with
 * casts and forwards them to the backend adapter together with a callback. The adapter answers
 * through that callback, which serializes a reply carrying the request's Id and Name and sends it
 * asynchronously to the same session, so replies can arrive in any order and after ExecuteMethod
 * has returned. The routing table is built once in the constructor and only read afterwards.
 * Failures before dispatch get a best-effort error reply parsed from the raw text, and send
 * failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dratavo.Domain.Games;
using Dratavo.Logging;
using Dratavo.Plugin.Host.Communication;
using Dratavo.Plugin.Host.Protocol;
using FenlaLia.Contract;
using Dratavo.Plugin.Service;
using Dratavo.Plugin;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Dratavo.Plugin.Host
{
    /// <summary>
    /// Dispatches JSON method-call messages from a client session to the matching backend operation
    /// and sends each result back to that session as a callback message.
    /// </summary>
    class ApiMethodInvoker
    {
        #region Fields

        /// <summary>
        /// Backend adapter that every handler forwards to. Its public lowercase method names are
        /// also compared against the handlers here during construction, so a null adapter makes
        /// that comparison throw and construction fails.
        /// </summary>
        readonly APIAdapter _api;
        /// <summary>
        /// Used only by InvokeCallback to deliver replies. Any failure from it is caught and logged
        /// there, so a failing sender loses replies without stopping dispatch.
        /// </summary>
        readonly ISender _sender;
        /// <summary>
        /// Compared with the key carried in each incoming message before any handler runs. Null
        /// turns the check off.
        /// </summary>
        readonly string _apiKey;
        /// <summary>
        /// Set only from the shutdown handler's callback, after that request's reply has been
        /// handed to the sender.
        /// </summary>
        readonly ManualResetEvent _shutdownToken;
        /// <summary>
        /// Built once per invoker and reused for every reply. Incoming text is parsed with
        /// JsonConvert's defaults instead, so this converter affects output only.
        /// </summary>
        readonly JsonSerializer _serializer;

        /// <summary>
        /// Maps wire name to handler. It is written once during construction and afterwards only
        /// read by the dispatcher. The dictionary uses the default string comparer, so lookups are
        /// case-sensitive and "Init" does not find init.
        /// </summary>
        Dictionary<string, MethodInfo> _implementedApiMethods;

        #endregion

        #region Constructor

        /// <summary>
        /// The shutdown token may be null, in which case shutdown replies without signalling
        /// anyone. The routing table is built here, so a reflection failure aborts construction.
        /// </summary>
        public ApiMethodInvoker(APIAdapter api, ISender sender, string apiKey, ManualResetEvent shutdownToken)
        {
            // The arguments are stored without null checks. A null sender only surfaces when the
            // first reply is sent, where the failure is caught and logged.
            _api = api;
            _sender = sender;
            _apiKey = apiKey;
            _shutdownToken = shutdownToken;
            // Enums are written as their names in every reply built with this serializer.
            _serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings
            {
                Converters = { new StringEnumConverter() }
            });

            // Must run after the fields above are assigned, because it reflects on the adapter's
            // runtime type. Any exception from it leaves the constructor through the rethrow
            // inside.
            ValidateApiImplementation();
        }

        /// <summary>
        /// Runs once, from the constructor, in two passes: it collects this class's handlers, then
        /// compares them with the adapter's public operations. Only the first pass changes state;
        /// the second only logs.
        /// </summary>
        void ValidateApiImplementation()
        {
            try
            {
                // Builds the routing table: every non-public instance method of this class whose
                // name starts with a lowercase letter is a handler, keyed by its exact name as it
                // arrives in the message. Renaming a handler changes the wire name it answers to.
                // ToDictionary throws on a duplicate name, so an overloaded handler would make the
                // constructor fail.
                _implementedApiMethods = this.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(m => Char.IsLower(m.Name[0]))
                    .ToDictionary(m => m.Name, m => m);

                // Lists the public lowercase methods of the backend adapter that have no handler
                // here. Event accessors (add_/remove_) are skipped because they are not callable
                // operations. A missing handler is only logged, and calls to it are answered with
                // a not-implemented error.
                var missingMethod = _api.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => Char.IsLower(m.Name[0]))
                    .Where(m => !m.Name.StartsWith("add_") && !m.Name.StartsWith("remove_") && !_implementedApiMethods.ContainsKey(m.Name))
                    .Select(m => m.Name)
                    .ToList();

                // An overloaded adapter operation that has no handler is listed once per overload.
                // When the list is empty nothing is logged.
                foreach (var method in missingMethod)
                {
                    Logger.Warn("missing implementation of: " + method);
                }
            }
            catch (Exception e)
            {
                // Both passes end up here: a duplicate handler name from the first pass and a null
                // adapter from the second.
                Logger.Error(e, "create implement api's list error");
                // Rethrown so the invoker is never built with a partial or empty routing table.
                throw;
            }
        }

        #endregion

        #region Method calls handling

        /// <summary>
        /// Entry point for one raw message from one session. It returns as soon as the handler has
        /// handed the work to the adapter, and the result arrives later through InvokeCallback. No
        /// exception from parsing or the key check escapes: each is logged and answered through the
        /// best-effort error path.
        /// </summary>
        public void ExecuteMethod(string clientSessionId, string messageText)
        {
            try
            {
                // The text "null" yields a null message, so the key check below throws
                // NullReferenceException. The fallback then cannot parse "null" as an object, and
                // no reply is sent.
                var message = JsonConvert.DeserializeObject<ExecuteMethodMessage>(messageText);
                // The key is checked before the session id is attached and before dispatch. A
                // wrong key therefore never reaches a handler and goes to the error path below.
                ValidateApiKey(message.ApiKey);
                // Any session id carried in the text is replaced by the transport's value, so
                // every reply for this request goes back to the session the text came from.
                message.ClientSessionId = clientSessionId;
                // The private overload catches everything itself, so failures inside a handler are
                // answered there and never reach the catch below.
                ExecuteMethod(message);
            }
            catch (Exception ex)
            {
                // This log line reads "invalid message" for every failure caught here, including a
                // key mismatch.
                Logger.Error(ex, "invalid message");
                // Falls back to the raw text, because the message may not have deserialized at
                // all.
                TryToInvokeErrorCallbackFromMessage(clientSessionId, messageText, ex);
            }
        }

        /// <summary>
        /// Resolves the handler by name and runs it on the calling thread. A null Name makes
        /// TryGetValue throw ArgumentNullException, which the generic catch answers like any other
        /// failure.
        /// </summary>
        void ExecuteMethod(ExecuteMethodMessage message)
        {
            try
            {
                MethodInfo methodInfo;
                // An unknown name is turned into the same failure reply shape as any other error,
                // so the client always gets an answer for its id.
                if (!_implementedApiMethods.TryGetValue(message.Name, out methodInfo))
                    throw new NotImplementedException();
                // Reflection wraps any exception from the handler in a TargetInvocationException.
                // The generic catch below therefore reports the wrapper's message, not the
                // handler's own. Only failures thrown before the handler returns land here, such
                // as a bad argument cast or a missing index. Errors the backend reports later
                // arrive through the callback instead.
                methodInfo.Invoke(this, new object[] { message });
            }
            catch (NotImplementedException ex)
            {
                // Only an unknown name reaches this block. A NotImplementedException thrown inside
                // a handler arrives wrapped by reflection and goes to the generic catch instead.
                // The reply is started before the log line is written, and it carries the
                // exception's default message.
                var result = new CallbackResult(false, ex.Message, "");
                InvokeCallback(message, result);
                Logger.Error(ex, "method not implemented: '" + message.Name + "'");
            }
            catch (Exception ex)
            {
                // Covers argument failures such as a bad cast, a missing index or an overflowing
                // number. All of them get the same failure shape, with an empty string as the last
                // field.
                var result = new CallbackResult(false, ex.Message, "");
                InvokeCallback(message, result);
                Logger.Error(ex, "Execute method error: '" + message.Name + "' (invalid arguments)");
            }
        }

        /// <summary>
        /// The first argument is handed on in whatever shape deserialization gave it. Any further
        /// arguments are ignored.
        /// </summary>
        void init(ExecuteMethodMessage message)
        {
            // A null Args gives a null config. An empty array throws IndexOutOfRangeException,
            // which is answered as an error.
            var config = message.Args?.GetValue(0);
            // One reply is sent per invocation of the callback. If the adapter invoked it twice,
            // the client would get two replies with this request's id.
            _api.init(config, res => InvokeCallback(message, res));
        }

        /// <summary>
        /// Reads no arguments, so Args may be null or empty.
        /// </summary>
        void shutdown(ExecuteMethodMessage message)
        {
            _api.shutdown(res =>
            {
                InvokeCallback(message, res);
                // The shutdown signal is raised right after the reply is handed to the async
                // sender. The send may still be in progress when waiters wake.
                _shutdownToken?.Set();
            });
        }

        /// <summary>
        /// Takes no arguments, and anything in Args is ignored.
        /// </summary>
        void getAgentState(ExecuteMethodMessage message)
        {
            _api.getAgentState(res => InvokeCallback(message, res));
        }

        void updateAddonsSettings(ExecuteMethodMessage message)
        {
            // Args.First() throws on a null or empty Args, even though message itself is
            // null-checked.
            object args = message?.Args.First();
            // The first argument reaches the adapter unchanged, as a JObject when the client sent
            // an object. Any later arguments are dropped.
            _api.updateAddonsSettings(args, res => InvokeCallback(message, res));
        }

        void updateAdvancedSettings(ExecuteMethodMessage message)
        {
            // Same argument handling as updateAddonsSettings: a null or empty Args throws before
            // the adapter is called.
            object settings = message?.Args.First();
            _api.updateAdvancedSettings(settings, res => InvokeCallback(message, res));
        }

        /// <summary>
        /// Like the other argument-less handlers, this one works even when Args is null.
        /// </summary>
        void getAppContentPath(ExecuteMethodMessage message)
        {
            _api.getAppContentPath(res => InvokeCallback(message, res));
        }

        void getSystemProperties(ExecuteMethodMessage message)
        {
            _api.getSystemProperties(res => InvokeCallback(message, res));
        }

        /// <summary>
        /// Chooses between the adapter's two getGameInstances overloads depending on whether any
        /// arguments were sent.
        /// </summary>
        void getGameInstances(ExecuteMethodMessage message)
        {
            // A null Args makes the lifted comparison false, so both a null and an empty array
            // take the unfiltered call below.
            if (message.Args?.Length > 0)
            {
                // Null entries become empty strings, and CRLF is stripped, so "12\r\n" becomes
                // "12". Without any arguments the unfiltered overload is called.
                var gameIds = Array.ConvertAll(message.Args, (obj) => (obj != null ? obj.ToString().Replace("\r\n", "") : null) ?? string.Empty);
                // Each argument becomes one id string. For example, a JSON number 7 arrives as a
                // boxed long and becomes "7".
                _api.getGameInstances(gameIds, res => InvokeCallback(message, res));
                // Without this return the unfiltered overload would also run, and the client would
                // get two replies with the same id.
                return;
            }
            _api.getGameInstances(res => InvokeCallback(message, res));
        }

        void getModpacks(ExecuteMethodMessage message)
        {
            // Convert.ToInt32 accepts a boxed long or a numeric string, as JSON numbers may
            // arrive, where an (int) cast would throw. For example, 5L and "5" both give 5.
            int gameId = Convert.ToInt32(message.Args[0]);
            // Convert.ToInt32 turns a null argument into 0 and a JSON true into 1. It rounds
            // fractions to the nearest even integer, so 2.5 gives 2 and 3.5 gives 4. A value above
            // int.MaxValue throws OverflowException and is answered as an error. These rules hold
            // for every Convert.ToInt32 call in this class.
            _api.getModpacks(gameId, res => InvokeCallback(message, res));
        }

        void getModpack(ExecuteMethodMessage message)
        {
            // The string cast accepts a JSON string, or null, which passes through as null. A
            // number or object fails with InvalidCastException. Every (string) cast in this class
            // behaves this way.
            string gameInstanceId = (string)message.Args[0];
            _api.getModpack(gameInstanceId, res => InvokeCallback(message, res));
        }

        void deleteModpack(ExecuteMethodMessage message)
        {
            // With no arguments the index throws before the adapter is called, so the adapter
            // never receives a delete request without an id.
            _api.deleteModpack((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void launchModpack(ExecuteMethodMessage message)
        {
            string gameInstanceId = (string)message.Args[0];
            // Both arguments are required and positional: the instance id first, then the auth
            // server string. A one-element Args fails here.
            string authServer = (string)message.Args[1];
            _api.launchModpack(gameInstanceId, authServer, res => InvokeCallback(message, res));
        }

        void importModpack(ExecuteMethodMessage message)
        {
            // Exactly one string is read, and extra arguments are ignored.
            _api.importModpack((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void exportModpack(ExecuteMethodMessage message)
        {
            // The second argument is passed through unconverted, in whatever shape deserialization
            // produced.
            _api.exportModpack((string)message.Args[0], message.Args[1], res => InvokeCallback(message, res));
        }

        void getModpackExportTree(ExecuteMethodMessage message)
        {
            _api.getModpackExportTree((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void createModpack(ExecuteMethodMessage message)
        {
            // The first argument is forwarded raw, with no shape check here. A JSON object in the
            // request arrives as a JObject.
            _api.createModpack(message.Args[0], res => InvokeCallback(message, res));
        }

        void enableOrDisableProject(ExecuteMethodMessage message)
        {
            // Argument order is fixed: int, string, int, bool. A JSON number in the bool slot
            // fails the cast and is answered as an error.
            _api.enableOrDisableProject(
                Convert.ToInt32(message.Args[0]), 
                ((string)message.Args[1]), 
                Convert.ToInt32(message.Args[2]), 
                ((bool) message.Args[3]), 
                res => InvokeCallback(message, res)
                );
        }

        void getGameInstancesByGame(ExecuteMethodMessage message)
        {
            int gameId = Convert.ToInt32(message.Args[0]);
            // Uses the same integer conversion as getModpacks, so a null id reaches the adapter as
            // 0.
            _api.getGameInstancesByGame(gameId, res => InvokeCallback(message, res));
        }

        void scanGameInstance(ExecuteMethodMessage message)
        {
            // This handler and the three after it each take a single string and forward it. They
            // differ only in the adapter operation they call.
            _api.scanGameInstance((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void refreshGameInstance(ExecuteMethodMessage message)
        {
            _api.refreshGameInstance((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void launchGameInstance(ExecuteMethodMessage message)
        {
            _api.launchGameInstance((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void repairFolderPermissions(ExecuteMethodMessage message)
        {
            _api.repairFolderPermissions((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void updateGameInstanceProperties(ExecuteMethodMessage message)
        {
            // The id is cast, while the second argument is forwarded in its deserialized form. The
            // adapter receives them in this order.
            _api.updateGameInstanceProperties((string)message.Args[0], message.Args[1], res => InvokeCallback(message, res));
        }

        void detectGames(ExecuteMethodMessage message)
        {
            // These defaults apply when the client sends no arguments at all: no skipping and no
            // id filter.
            var skipIfMinGameIdsAlreadyDetected = false;
            object gameIds = null;
            if (message.Args?.Length > 0)
            {
                // When any argument is present, both must be. With only one, Args[1] throws and
                // the call fails.
                skipIfMinGameIdsAlreadyDetected = ((bool)message.Args[0]);
                // The second argument is forwarded raw. A JSON null here gives the same null as
                // the default above.
                gameIds = message.Args[1];
            }
            _api.detectGames(skipIfMinGameIdsAlreadyDetected, gameIds, res => InvokeCallback(message, res));
        }

        void cancelDetectGames(ExecuteMethodMessage message)
        {
            _api.cancelDetectGames(res => InvokeCallback(message, res));
        }

        void detectGame(ExecuteMethodMessage message)
        {
            // Arguments are evaluated left to right, so a bad id is the failure reported even when
            // the name is also wrong.
            int gameId = Convert.ToInt32(message.Args[0]);
            string instanceName = (string)message.Args[1];
            _api.detectGame(gameId, instanceName, res => InvokeCallback(message, res));
        }

        void addGameFromPath(ExecuteMethodMessage message)
        {
            // One string argument. Any later arguments are ignored.
            _api.addGameFromPath((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void getInstalledMods(ExecuteMethodMessage message)
        {
            _api.getInstalledMods((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void isInternetAvailable(ExecuteMethodMessage message)
        {
            _api.isInternetAvailable(res => InvokeCallback(message, res));
        }

        void installMod(ExecuteMethodMessage message)
        {
            // The install source arrives as an integer and is cast to the enum without a range
            // check. A value outside the defined members passes through unchanged.
            _api.installMod((string)message.Args[0], Convert.ToInt32(message.Args[1]), Convert.ToInt32(message.Args[2]), (InstallSource)Convert.ToInt32(message.Args[3]), message.Args[4], res => InvokeCallback(message, res));
        }

        /// <summary>
        /// Uses the same five-argument layout as installMod: a string, two integers, an integer
        /// cast to InstallSource without a range check, then a raw value.
        /// </summary>
        void installProjectToModpack(ExecuteMethodMessage message)
        {
            _api.installProjectToModpack((string)message.Args[0], Convert.ToInt32(message.Args[1]), Convert.ToInt32(message.Args[2]), (InstallSource)Convert.ToInt32(message.Args[3]), message.Args[4], res => InvokeCallback(message, res));
        }

        void removeProjectsFromModpack(ExecuteMethodMessage message)
        {
            // The second argument's text form is stripped of CRLF and spaces before parsing. For
            // example, "[1, 2]" becomes "[1,2]" and parses as {1, 2}.
            var addons = JsonConvert.DeserializeObject<int[]>(message.Args[1].ToString().Replace("\r\n", "").Replace(" ", ""));
            // The list is parsed before Args[0] is cast, so a malformed list fails first. Both a
            // JSON array and a string holding one are accepted, because either one's text form
            // parses as an int array.
            _api.removeProjectsFromModpack((string)message.Args[0], addons, res => InvokeCallback(message, res));
        }

        void updateProjectInModpack(ExecuteMethodMessage message)
        {
            // Arguments are a string, two integers, then a raw value forwarded as-is.
            _api.updateProjectInModpack((string)message.Args[0], Convert.ToInt32(message.Args[1]), Convert.ToInt32(message.Args[2]), message.Args[3], res => InvokeCallback(message, res));
        }

        void checkGamePrerequisites(ExecuteMethodMessage message)
        {
            _api.checkGamePrerequisites((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void installGamePrerequisites(ExecuteMethodMessage message)
        {
            // The game id is converted from a number and cast to GameId without a range check.
            _api.installGamePrerequisites((string)message.Args[0], (GameId)Convert.ToInt32(message.Args[1]), res => InvokeCallback(message, res));
        }

        void updateMod(ExecuteMethodMessage message)
        {
            // Same layout as updateProjectInModpack: a string, two integers and a raw value.
            _api.updateMod((string)message.Args[0], Convert.ToInt32(message.Args[1]), Convert.ToInt32(message.Args[2]), message.Args[3],  res => InvokeCallback(message, res));
        }

        void updateAllAddons(ExecuteMethodMessage message)
        {
            _api.updateAllAddons((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void uninstallAddons(ExecuteMethodMessage message)
        {
            // All spaces are removed before parsing, including any inside the string entries
            // themselves.
            var addons = JsonConvert.DeserializeObject<string[]>(message.Args[1].ToString().Replace("\r\n", "").Replace(" ", ""));
            // Example: the array ["a b", "c"] is stripped to ["ab","c"] before parsing, so the
            // adapter receives "ab" as the first entry.
            _api.uninstallAddons((string)message.Args[0], addons, res => InvokeCallback(message, res));
        }

        void updateInstalledAddonProperties(ExecuteMethodMessage message)
        {
            // Arguments are a string, an integer, then a raw value.
            _api.updateInstalledAddonProperties((string)message.Args[0], Convert.ToInt32(message.Args[1]), message.Args[2], res => InvokeCallback(message, res));
        }

        void syncUpdatePreferences(ExecuteMethodMessage message)
        {
            // A string, then a raw value that is not converted.
            _api.syncUpdatePreferences((string)message.Args[0], message.Args[1], res => InvokeCallback(message, res));
        }

        void syncGetGroups(ExecuteMethodMessage message)
        {
            // The single integer follows the same Convert.ToInt32 rules as getModpacks.
            _api.syncGetGroups(Convert.ToInt32(message.Args[0]), res => InvokeCallback(message, res));
        }

        void syncCreateGroup(ExecuteMethodMessage message)
        {
            // Two strings, both required, in fixed order.
            _api.syncCreateGroup((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void syncJoinGroup(ExecuteMethodMessage message)
        {
            // The bool cast is an unboxing, so only a JSON true or false passes. A string "true"
            // throws InvalidCastException and null throws NullReferenceException. Every (bool)
            // cast in this class behaves this way.
            _api.syncJoinGroup((string)message.Args[0], Convert.ToInt32(message.Args[1]), (bool)message.Args[2], res => InvokeCallback(message, res));
        }

        void syncLeaveGroup(ExecuteMethodMessage message)
        {
            _api.syncLeaveGroup((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void syncRemoveComputer(ExecuteMethodMessage message)
        {
            // Two strings, both required.
            _api.syncRemoveComputer((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void syncSaveBackup(ExecuteMethodMessage message)
        {
            _api.syncSaveBackup((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void syncApplySnapshot(ExecuteMethodMessage message)
        {
            _api.syncApplySnapshot((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void syncRestoreBackup(ExecuteMethodMessage message)
        {
            // Two strings in fixed order. A one-element Args fails on the second index.
            _api.syncRestoreBackup((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void syncGetComputerName(ExecuteMethodMessage message)
        {
            // Takes no arguments.
            _api.syncGetComputerName(res => InvokeCallback(message, res));
        }

        void deleteAddonSavedVariables(ExecuteMethodMessage message)
        {
            // A string, then an integer converted with Convert.ToInt32.
            _api.deleteAddonSavedVariables((string)message.Args[0], Convert.ToInt32(message.Args[1]), res => InvokeCallback(message, res));
        }

        void updateClientSessionInfo(ExecuteMethodMessage message)
        {
            // The first argument is forwarded raw.
            _api.updateClientSessionInfo(message.Args[0], res => InvokeCallback(message, res));
        }

        void getDrives(ExecuteMethodMessage message)
        {
            // Takes no arguments, so Args may be null.
            _api.getDrives( res => InvokeCallback(message, res));
        }

        void registerAppScheme(ExecuteMethodMessage message)
        {
            // Two strings, both required.
            _api.registerAppScheme((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        
        void updateMinecraftSettings(ExecuteMethodMessage message)
        {
            // Same null handling as init: a missing Args gives null settings, and an empty array
            // throws.
            var settings = message.Args?.GetValue(0);
            _api.updateMinecraftSettings(settings, res => InvokeCallback(message, res));
        }

        void getJavaVersionInfo(ExecuteMethodMessage message)
        {
            _api.getJavaVersionInfo((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftGetInstallState(ExecuteMethodMessage message)
        {
            // Takes no arguments.
            _api.minecraftGetInstallState(res => InvokeCallback(message, res));
        }

        void minecraftIsValidLocation(ExecuteMethodMessage message)
        {
            // One string argument.
            _api.minecraftIsValidLocation((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftGetDefaultLocation(ExecuteMethodMessage message)
        {
            _api.minecraftGetDefaultLocation(res => InvokeCallback(message, res));
        }

        void minecraftChangeLocation(ExecuteMethodMessage message)
        {
            _api.minecraftChangeLocation((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftTaskRepairInstallation(ExecuteMethodMessage message)
        {
            // A single bool, subject to the unboxing rules described at syncJoinGroup.
            _api.minecraftTaskRepairInstallation((bool)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftGetInstances(ExecuteMethodMessage message)
        {
            _api.minecraftGetInstances(res => InvokeCallback(message, res));
        }

        void minecraftTaskDuplicateModpack(ExecuteMethodMessage message)
        {
            _api.minecraftTaskDuplicateModpack((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftTaskLaunchInstance(ExecuteMethodMessage message)
        {
            // The argument is forwarded raw, unlike the string-id handlers around it.
            _api.minecraftTaskLaunchInstance(message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftTaskLaunchVanilla(ExecuteMethodMessage message)
        {
            // A single bool, so a missing or null value fails before the adapter is called.
            _api.minecraftTaskLaunchVanilla((bool)message.Args[0], res => InvokeCallback(message, res));
        }

        void createFolder(ExecuteMethodMessage message)
        {
            _api.createFolder((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftGetInstancesByModpackId(ExecuteMethodMessage message)
        {
            // A single integer, converted with Convert.ToInt32.
            _api.minecraftGetInstancesByModpackId(Convert.ToInt32(message.Args[0]), res => InvokeCallback(message, res));
        }

        void minecraftGetInstanceByGuid(ExecuteMethodMessage message)
        {
            _api.minecraftGetInstanceByGuid((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftCancelCurrentTask(ExecuteMethodMessage message)
        {
            _api.minecraftCancelCurrentTask((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftTaskCreateModpack(ExecuteMethodMessage message)
        {
            // Four positional arguments: two integers, a string, and an integer cast to
            // InstallSource with the same unchecked enum cast as installMod.
            _api.minecraftTaskCreateModpack(Convert.ToInt32(message.Args[0]), Convert.ToInt32(message.Args[1]), (string)message.Args[2], (InstallSource)Convert.ToInt32(message.Args[3]), res => InvokeCallback(message, res));
        }

        void minecraftTaskUpdateModpack(ExecuteMethodMessage message)
        {
            // A string, an integer and a bool, all three required.
            _api.minecraftTaskUpdateModpack((string)message.Args[0], Convert.ToInt32(message.Args[1]), (bool)message.Args[2], res => InvokeCallback(message, res));
        }

        void minecraftTaskDeleteModpack(ExecuteMethodMessage message)
        {
            // A string and a bool. A JSON number in the bool slot fails the cast.
            _api.minecraftTaskDeleteModpack((string)message.Args[0], (bool)message.Args[1], res => InvokeCallback(message, res));
        }

        void minecraftUpdateInstanceProperties(ExecuteMethodMessage message)
        {
            // A string, then a raw value forwarded unchanged.
            _api.minecraftUpdateInstanceProperties((string)message.Args[0], message.Args[1], res => InvokeCallback(message, res));
        }

        void minecraftTaskRepairInstance(ExecuteMethodMessage message)
        {
            _api.minecraftTaskRepairInstance((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftTaskCreateCustomInstance(ExecuteMethodMessage message)
        {
            // The argument is forwarded raw.
            _api.minecraftTaskCreateCustomInstance(message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftTaskImportInstance(ExecuteMethodMessage message)
        {
            _api.minecraftTaskImportInstance((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftUpdateInstanceModloaderVersion(ExecuteMethodMessage message)
        {
            // Two strings, both required.
            _api.minecraftUpdateInstanceModloaderVersion((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void minecraftUpdateInstalledAddonEnabled(ExecuteMethodMessage message)
        {
            // A string, an integer and a bool, in that order.
            _api.minecraftUpdateInstalledAddonEnabled((string)message.Args[0], Convert.ToInt32(message.Args[1]), (bool)message.Args[2], res => InvokeCallback(message, res));
        }

        void minecraftTaskExportInstance(ExecuteMethodMessage message)
        {
            // A string, then a raw value forwarded unchanged.
            _api.minecraftTaskExportInstance((string)message.Args[0], message.Args[1], res => InvokeCallback(message, res));
        }

        void minecraftGetExportTree(ExecuteMethodMessage message)
        {
            _api.minecraftGetExportTree((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftGetInstanceCrashlog(ExecuteMethodMessage message)
        {
            _api.minecraftGetInstanceCrashlog((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftTaskSubmitInstanceCrashlog(ExecuteMethodMessage message)
        {
            // A string, then a raw value.
            _api.minecraftTaskSubmitInstanceCrashlog((string)message.Args[0], message.Args[1], res => InvokeCallback(message, res));
        }

        void minecraftSaveCustomSkin(ExecuteMethodMessage message)
        {
            // Takes seven positional arguments. The sixth uses Convert.ToInt64, so a value such as
            // 3000000000, above int.MaxValue, is accepted here where Convert.ToInt32 would throw.
            _api.minecraftSaveCustomSkin((string)message.Args[0], (string)message.Args[1], (string)message.Args[2], (string)message.Args[3], (string)message.Args[4], Convert.ToInt64(message.Args[5]), (string)message.Args[6], res => InvokeCallback(message, res));
        }

        void minecraftGetCustomSkins(ExecuteMethodMessage message)
        {
            _api.minecraftGetCustomSkins((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftDeleteCustomSkin(ExecuteMethodMessage message)
        {
            _api.minecraftDeleteCustomSkin((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void minecraftRenameCustomSkin(ExecuteMethodMessage message)
        {
            // Three strings, all required.
            _api.minecraftRenameCustomSkin((string)message.Args[0], (string)message.Args[1], (string)message.Args[2], res => InvokeCallback(message, res));
        }

        void getMinecraftServers(ExecuteMethodMessage message)
        {
            // Takes no arguments.
            _api.getMinecraftServers(res => InvokeCallback(message, res));
        }

        void addMinecraftServers(ExecuteMethodMessage message)
        {
            // The servers arrive as one JSON array; each entry is handed on as its JSON object.
            _api.addMinecraftServers(((JArray)message.Args[0]).Cast<object>().ToArray(), res => InvokeCallback(message, res));
        }

        void deleteMinecraftServers(ExecuteMethodMessage message)
        {
            // Anything other than a JSON array fails the JArray cast. A JSON null passes the cast
            // as null and then throws on the ToObject call.
            _api.deleteMinecraftServers(((JArray)message.Args[0]).ToObject<string[]>(), res => InvokeCallback(message, res));
        }

        void runningTasksCount(ExecuteMethodMessage message)
        {
            _api.runningTasksCount(res => InvokeCallback(message, res));
        }

        void updateGamesSettings(ExecuteMethodMessage message)
        {
            // The argument is forwarded raw.
            _api.updateGamesSettings(message.Args[0], res => InvokeCallback(message, res));
        }

        void copyFolder(ExecuteMethodMessage message)
        {
            // Two strings in fixed order. The same layout is used by the two folder handlers that
            // follow.
            _api.copyFolder((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void moveFolder(ExecuteMethodMessage message)
        {
            _api.moveFolder((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void moveDirectoryWithRetries(ExecuteMethodMessage message)
        {
            _api.moveDirectoryWithRetries((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void deleteFolder(ExecuteMethodMessage message)
        {
            _api.deleteFolder((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void getSpecialFolder(ExecuteMethodMessage message)
        {
            // A single integer, with the same conversion rules as getModpacks.
            _api.getSpecialFolder(Convert.ToInt32(message.Args[0]), res => InvokeCallback(message, res));
        }

        void copyFile(ExecuteMethodMessage message)
        {
            // The argument is forwarded raw. The file handlers that take a whole object, as
            // opposed to a string, do the same.
            _api.copyFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void writeFileBytes(ExecuteMethodMessage message)
        {
            _api.writeFileBytes(message.Args[0], res => InvokeCallback(message, res));
        }

        void renameFile(ExecuteMethodMessage message)
        {
            // Two strings in fixed order.
            _api.renameFile((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void replaceFile(ExecuteMethodMessage message)
        {
            _api.replaceFile((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void deleteFile(ExecuteMethodMessage message)
        {
            _api.deleteFile((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void readFile(ExecuteMethodMessage message)
        {
            _api.readFile((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void appendFile(ExecuteMethodMessage message)
        {
            // Two strings in fixed order, both required.
            _api.appendFile((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void extractFile(ExecuteMethodMessage message)
        {
            _api.extractFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void downloadFile(ExecuteMethodMessage message)
        {
            _api.downloadFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void uploadFile(ExecuteMethodMessage message)
        {
            _api.uploadFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void putFile(ExecuteMethodMessage message)
        {
            _api.putFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void getFileHash(ExecuteMethodMessage message)
        {
            // A string, then an integer.
            _api.getFileHash((string)message.Args[0], Convert.ToInt32(message.Args[1]), res => InvokeCallback(message, res));
        }

        void getFileInfo(ExecuteMethodMessage message)
        {
            _api.getFileInfo((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void getDirectoryInfo(ExecuteMethodMessage message)
        {
            _api.getDirectoryInfo((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void isFolderLocked(ExecuteMethodMessage message)
        {
            _api.isFolderLocked((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void getDriveInfo(ExecuteMethodMessage message)
        {
            _api.getDriveInfo((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void createShortcut(ExecuteMethodMessage message)
        {
            // Four strings, all required.
            _api.createShortcut((string)message.Args[0], (string)message.Args[1], (string)message.Args[2], (string)message.Args[3], res => InvokeCallback(message, res));
        }

        void createZip(ExecuteMethodMessage message)
        {
            _api.createZip(message.Args[0], res => InvokeCallback(message, res));
        }

        void zipFolder(ExecuteMethodMessage message)
        {
            _api.zipFolder(message.Args[0], res => InvokeCallback(message, res));
        }

        void getHiddenDirectories(ExecuteMethodMessage message)
        {
            _api.getHiddenDirectories((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void runProcess(ExecuteMethodMessage message)
        {
            // The request is forwarded raw, in its deserialized shape.
            _api.runProcess(message.Args[0], res => InvokeCallback(message, res));
        }

        void killProcess(ExecuteMethodMessage message)
        {
            // The process id uses Convert.ToInt32, so a null id reaches the adapter as 0.
            _api.killProcess(Convert.ToInt32(message.Args[0]), res => InvokeCallback(message, res));
        }

        void processExists(ExecuteMethodMessage message)
        {
            _api.processExists(Convert.ToInt32(message.Args[0]), res => InvokeCallback(message, res));
        }

        void getProcessInfo(ExecuteMethodMessage message)
        {
            _api.getProcessInfo(Convert.ToInt32(message.Args[0]), res => InvokeCallback(message, res));
        }

        void getProcessesByName(ExecuteMethodMessage message)
        {
            // The name is forwarded without a string cast, so any JSON shape reaches the adapter.
            _api.getProcessesByName(message.Args[0], res => InvokeCallback(message, res));
        }

        void getProcessesCommandLineByName(ExecuteMethodMessage message)
        {
            _api.getProcessesCommandLineByName(message.Args[0], res => InvokeCallback(message, res));
        }

        void getProcessCommandLineById(ExecuteMethodMessage message)
        {
            _api.getProcessCommandLineById(Convert.ToInt32(message.Args[0]), res => InvokeCallback(message, res));
        }

        void convertImageToIcon(ExecuteMethodMessage message)
        {
            _api.convertImageToIcon((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void httpPostRequest(ExecuteMethodMessage message)
        {
            // Three strings, then a raw value.
            _api.httpPostRequest((string)message.Args[0], (string)message.Args[1], (string)message.Args[2], message.Args[3], res => InvokeCallback(message, res));
        }

        void httpGetRequest(ExecuteMethodMessage message)
        {
            // A string, then a raw value.
            _api.httpGetRequest((string)message.Args[0], message.Args[1], res => InvokeCallback(message, res));
        }

        void tcpTransact(ExecuteMethodMessage message)
        {
            // Five arguments: a string, an integer, two strings and an integer.
            _api.tcpTransact((string)message.Args[0], Convert.ToInt32(message.Args[1]), (string)message.Args[2], (string)message.Args[3], Convert.ToInt32(message.Args[4]), res => InvokeCallback(message, res));
        }

        void getZipEntries(ExecuteMethodMessage message)
        {
            _api.getZipEntries(message.Args[0], res => InvokeCallback(message, res));
        }

        void readZipEntry(ExecuteMethodMessage message)
        {
            _api.readZipEntry(message.Args[0], res => InvokeCallback(message, res));
        }

        void getForegroundWindowFromPoint(ExecuteMethodMessage message)
        {
            // Two integers, both converted with Convert.ToInt32.
            _api.getForegroundWindowFromPoint(Convert.ToInt32(message.Args[0]), Convert.ToInt32(message.Args[1]), res => InvokeCallback(message, res));
        }

        void deleteInstanceFiles(ExecuteMethodMessage message)
        {
            _api.deleteInstanceFiles((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void removeInstanceFromStore(ExecuteMethodMessage message)
        {
            _api.removeInstanceFromStore((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void trimInstanceBackups(ExecuteMethodMessage message)
        {
            // A string, then an integer.
            _api.trimInstanceBackups((string)message.Args[0], Convert.ToInt32(message.Args[1]), res => InvokeCallback(message, res));
        }

        void installProjectsBatch(ExecuteMethodMessage message)
        {
            _api.installProjectsBatch(message.Args[0], res => InvokeCallback(message, res));
        }

        void resolveModloaderApiMod(ExecuteMethodMessage message)
        {
            _api.resolveModloaderApiMod(message.Args[0], res => InvokeCallback(message, res));
        }

        void refreshInstalledFileAvailability(ExecuteMethodMessage message)
        {
            _api.refreshInstalledFileAvailability(message.Args[0], res => InvokeCallback(message, res));
        }

        void cancelModpackTask(ExecuteMethodMessage message)
        {
            _api.cancelModpackTask((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void changeProjectsLockedState(ExecuteMethodMessage message)
        {
            _api.changeProjectsLockedState(message.Args[0], res => InvokeCallback(message, res));
        }

        void updateInstalledProjectsProperties(ExecuteMethodMessage message)
        {
            _api.updateInstalledProjectsProperties(message.Args[0], res => InvokeCallback(message, res));
        }

        void updateDiscordRichPresence(ExecuteMethodMessage message)
        {
            _api.updateDiscordRichPresence(message.Args[0], res => InvokeCallback(message, res));
        }

        void enableDiscordRichPresence(ExecuteMethodMessage message)
        {
            // A single bool, with the same unboxing rules as syncJoinGroup.
            _api.enableDiscordRichPresence((bool)message.Args[0], res => InvokeCallback(message, res));
        }

        void changeModpackProperties(ExecuteMethodMessage message)
        {
            _api.changeModpackProperties((string)message.Args[0], message.Args[1], res => InvokeCallback(message, res));
        }

        void downloadProjectFile(ExecuteMethodMessage message)
        {
            // A string, then two integers.
            _api.downloadProjectFile((string)message.Args[0], Convert.ToInt32(message.Args[1]), Convert.ToInt32(message.Args[2]), res => InvokeCallback(message, res));
        }

        void getGameInstancesByIds(ExecuteMethodMessage message)
        {
            // Same array handling as deleteMinecraftServers: the argument must be a JSON array,
            // and it is converted to string[].
            _api.getGameInstancesByIds(((JArray)message.Args[0]).ToObject<string[]>(), res => InvokeCallback(message, res));
        }

        void detectGameFromPath(ExecuteMethodMessage message)
        {
            _api.detectGameFromPath(message.Args[0], res => InvokeCallback(message, res));
        }

        void getInstalledProjects(ExecuteMethodMessage message)
        {
            _api.getInstalledProjects(message.Args[0], res => InvokeCallback(message, res));
        }

        void getInstalledProjectById(ExecuteMethodMessage message)
        {
            _api.getInstalledProjectById(message.Args[0], res => InvokeCallback(message, res));
        }

        void getInstalledProjectByProjectId(ExecuteMethodMessage message)
        {
            _api.getInstalledProjectByProjectId(message.Args[0], res => InvokeCallback(message, res));
        }

        void getInstalledProjectsByGroupId(ExecuteMethodMessage message)
        {
            _api.getInstalledProjectsByGroupId(message.Args[0], res => InvokeCallback(message, res));
        }

        void installProjects(ExecuteMethodMessage message)
        {
            _api.installProjects(message.Args[0], res => InvokeCallback(message, res));
        }

        /// <summary>
        /// Takes no arguments.
        /// </summary>
        void getAllProjectOperations(ExecuteMethodMessage message)
        {
            _api.getAllProjectOperations(res => InvokeCallback(message, res));
        }

        void cancelOperation(ExecuteMethodMessage message)
        {
            _api.cancelOperation((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void deleteProjectOperations(ExecuteMethodMessage message)
        {
            // Same JArray cast and conversion as getGameInstancesByIds.
            _api.deleteProjectOperations(((JArray)message.Args[0]).ToObject<string[]>(), res => InvokeCallback(message, res));
        }

        void upsertProjectOperation(ExecuteMethodMessage message)
        {
            _api.upsertProjectOperation(message.Args[0], res => InvokeCallback(message, res));
        }

        void getModpacksByProjectId(ExecuteMethodMessage message)
        {
            // Two integers, both converted with Convert.ToInt32.
            _api.getModpacksByProjectId(Convert.ToInt32(message.Args[0]), Convert.ToInt32(message.Args[1]), res => InvokeCallback(message, res));
        }

        void cloneModpack(ExecuteMethodMessage message)
        {
            _api.cloneModpack(message.Args[0], res => InvokeCallback(message, res));
        }

        /// <summary>
        /// This handler and most of the internal handlers after it forward a single raw argument
        /// unchanged.
        /// </summary>
        void internalCreateInstance(ExecuteMethodMessage message)
        {
            _api.internalCreateInstance(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalSaveInstanceToDisk(ExecuteMethodMessage message)
        {
            // Takes no arguments.
            _api.internalSaveInstanceToDisk(res => InvokeCallback(message, res));
        }

        void internalDeleteInstance(ExecuteMethodMessage message)
        {
            // Two strings in fixed order.
            _api.internalDeleteInstance((string)message.Args[0], (string)message.Args[1], res => InvokeCallback(message, res));
        }

        void internalCreateMcInstance(ExecuteMethodMessage message)
        {
            _api.internalCreateMcInstance(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalResolveModLoaderVersion(ExecuteMethodMessage message)
        {
            _api.internalResolveModLoaderVersion(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalRunModpackInstallerForImport(ExecuteMethodMessage message)
        {
            _api.internalRunModpackInstallerForImport(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcSaveInstanceToDisk(ExecuteMethodMessage message)
        {
            // Casts its argument to string rather than forwarding it raw.
            _api.internalMcSaveInstanceToDisk((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void internalSetInstanceInstallActive(ExecuteMethodMessage message)
        {
            _api.internalSetInstanceInstallActive(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalResolveMcInstancePaths(ExecuteMethodMessage message)
        {
            _api.internalResolveMcInstancePaths(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdatePrepare(ExecuteMethodMessage message)
        {
            _api.internalMcUpdatePrepare(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdateGetAddonFile(ExecuteMethodMessage message)
        {
            _api.internalMcUpdateGetAddonFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdateBackupInstance(ExecuteMethodMessage message)
        {
            _api.internalMcUpdateBackupInstance(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdateReadInstalledPackProjects(ExecuteMethodMessage message)
        {
            _api.internalMcUpdateReadInstalledPackProjects(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdateDeleteOverrides(ExecuteMethodMessage message)
        {
            _api.internalMcUpdateDeleteOverrides(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdateInstallAddon(ExecuteMethodMessage message)
        {
            _api.internalMcUpdateInstallAddon(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdateInstallModpack(ExecuteMethodMessage message)
        {
            _api.internalMcUpdateInstallModpack(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdateApplyMetadata(ExecuteMethodMessage message)
        {
            _api.internalMcUpdateApplyMetadata(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcUpdateComplete(ExecuteMethodMessage message)
        {
            _api.internalMcUpdateComplete(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcInstallPrepare(ExecuteMethodMessage message)
        {
            _api.internalMcInstallPrepare(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcInstallModpack(ExecuteMethodMessage message)
        {
            _api.internalMcInstallModpack(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcInstallCancelCleanup(ExecuteMethodMessage message)
        {
            _api.internalMcInstallCancelCleanup(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalModpackInstallPrepare(ExecuteMethodMessage message)
        {
            _api.internalModpackInstallPrepare(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalCreateCustomInstance(ExecuteMethodMessage message)
        {
            _api.internalCreateCustomInstance(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalModpackUpdatePrepare(ExecuteMethodMessage message)
        {
            _api.internalModpackUpdatePrepare(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalGetModpackFile(ExecuteMethodMessage message)
        {
            _api.internalGetModpackFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalBackupModpackInstance(ExecuteMethodMessage message)
        {
            _api.internalBackupModpackInstance(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalSetModpackInstalledFile(ExecuteMethodMessage message)
        {
            _api.internalSetModpackInstalledFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalRestoreModpackInstance(ExecuteMethodMessage message)
        {
            _api.internalRestoreModpackInstance(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalDeleteModpackBackup(ExecuteMethodMessage message)
        {
            _api.internalDeleteModpackBackup(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcLaunchGetLayout(ExecuteMethodMessage message)
        {
            _api.internalMcLaunchGetLayout(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcLaunchValidateVersion(ExecuteMethodMessage message)
        {
            _api.internalMcLaunchValidateVersion(message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftApplyForgeHotfix(ExecuteMethodMessage message)
        {
            _api.minecraftApplyForgeHotfix(message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftWriteVersionJsonFields(ExecuteMethodMessage message)
        {
            _api.minecraftWriteVersionJsonFields(message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftInjectJarArchive(ExecuteMethodMessage message)
        {
            _api.minecraftInjectJarArchive(message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftStartLauncher(ExecuteMethodMessage message)
        {
            _api.minecraftStartLauncher(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcLaunchReportStep(ExecuteMethodMessage message)
        {
            _api.internalMcLaunchReportStep(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalMcLaunchReportProgress(ExecuteMethodMessage message)
        {
            _api.internalMcLaunchReportProgress(message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftIsCmdAutorunSet(ExecuteMethodMessage message)
        {
            // Takes no arguments.
            _api.minecraftIsCmdAutorunSet(res => InvokeCallback(message, res));
        }

        void internalMcLaunchComplete(ExecuteMethodMessage message)
        {
            _api.internalMcLaunchComplete(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalGetAvailableInstancePath(ExecuteMethodMessage message)
        {
            _api.internalGetAvailableInstancePath(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalDuplicateMcInstanceFile(ExecuteMethodMessage message)
        {
            _api.internalDuplicateMcInstanceFile(message.Args[0], res => InvokeCallback(message, res));
        }

        void internalImportMcInstanceFromPath(ExecuteMethodMessage message)
        {
            // Unlike most internal handlers, this one casts its argument to string rather than
            // forwarding it raw.
            _api.internalImportMcInstanceFromPath((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftGetLauncherTypes(ExecuteMethodMessage message)
        {
            _api.minecraftGetLauncherTypes(res => InvokeCallback(message, res));
        }

        void minecraftLauncherProcesses(ExecuteMethodMessage message)
        {
            // A single bool, with the same unboxing rules as syncJoinGroup.
            _api.minecraftLauncherProcesses((bool)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftInstallLauncher(ExecuteMethodMessage message)
        {
            _api.minecraftInstallLauncher((string)message.Args[0], res => InvokeCallback(message, res));
        }

        void minecraftRefreshInstances(ExecuteMethodMessage message)
        {
            _api.minecraftRefreshInstances(res => InvokeCallback(message, res));
        }

        void minecraftInstallModloader(ExecuteMethodMessage message)
        {
            // One string argument.
            _api.minecraftInstallModloader((string)message.Args[0], res => InvokeCallback(message, res));
        }
        #endregion

        #region Protocol handling

        /// <summary>
        /// Declared async void so handlers can pass it straight to the backend as a fire-and-forget
        /// callback. Every exception is caught inside because nothing awaits it, and an escaping
        /// exception would not reach the caller. Replies echo the request's Id and Name so the
        /// client can match them. Replies are sent in whatever order callbacks fire.
        /// </summary>
        async void InvokeCallback(ExecuteMethodMessage message, object result)
        {
            try
            {
                // Everything before the await, including building the JSON, runs on the thread
                // that invoked the callback. The method returns to that caller at the first await
                // that does not complete at once.
                var callbackMessage = new MethodCallbackMessage
                                      {
                                          Id = message.Id,
                                          Name = message.Name,
                                          result = result
                                      };
                // Uses the configured serializer, so enum values in results go out as names rather
                // than numbers.
                await _sender.SendAsync(message.ClientSessionId, Newtonsoft.Json.Linq.JObject.FromObject(callbackMessage, _serializer));
            }
            catch (Exception ex)
            {
                // A failed send is only logged. Nothing is retried, and the client gets no reply
                // for this id.
                Logger.Error(ex, string.Format("Failed sending '{0}' callback for message '{1}'", message.Name, message.Id));
            }
        }

        /// <summary>
        /// Fallback for messages that could not be dispatched at all. It recovers only the id and
        /// name from the raw text and reuses the normal reply path.
        /// </summary>
        void TryToInvokeErrorCallbackFromMessage(string clientSessionId, string messageText, Exception ex)
        {
            try
            {
                // Best-effort reply: this only works if the text is JSON with an integer "id". Any
                // failure here is swallowed, and then no reply is sent.
                var parsedMessage = JObject.Parse(messageText);
                // The indexer is case-sensitive, so only "id" and "name" are found. A missing id
                // makes the int conversion throw, and no reply is sent. A missing name becomes
                // null.
                var msg = new ExecuteMethodMessage()
                {
                    Id = (int)parsedMessage["id"],
                    Name = (string)parsedMessage["name"],
                    ClientSessionId = clientSessionId
                };

                // The "parse error:" prefix is used for every failure that reaches this path,
                // including an API key mismatch.
                var result = new CallbackResult(false, "parse error:" + ex.Message, "");
                // The reply goes to the session id passed in, not to one read from the text.
                InvokeCallback(msg, result);
            }
            catch
            {
                // ignore
            }
        }

        void ValidateApiKey(string apiKey)
        {
            // A null configured key disables the check entirely. Otherwise the match must be exact
            // and case-sensitive.
            if (_apiKey == null)
                return;

            // String inequality here is ordinal, so a message carrying no key (null) is rejected
            // whenever a key is configured.
            if (_apiKey != apiKey)
                throw new InvalidApiKeyException();
        }

        #endregion
    }
}
