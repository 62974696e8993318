/*
 * Hosts a named-pipe WCF service for overlay clients and sends typed events to them. Start builds
 * one OverlayService instance and a ServiceHost around it, replacing any earlier pair. Each
 * TriggerEvent overload then pushes the event through the callback channel of every connected
 * client that matches the optional game and process filters, and passes the same event on to
 * GameCommandInterface. Service is the state the two sides share: until Start has set it, Trigger
 * delivers nothing to overlay clients, but the GameCommandInterface call still runs.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Dratavo.Logging;
using Dratavo.Radium.Overlay.GameCommands;

namespace Dratavo.Radium.Overlay.Networking
{
    public class OverlayManager
    {
        // Singleton
        private static readonly OverlayManager _instance = new OverlayManager();
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static OverlayManager Instance { get { return _instance; } }
        
        /// <summary>
        /// Owned by this class and replaced on each Start; it is kept in step with Service.
        /// </summary>
        private ServiceHost _serviceHost;
        public OverlayService Service { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, AutoMatchData arg, int gameID = 0, int processID = 0)
        {
            // The same filters go to both targets, so an event scoped to one game or process
            // reaches the same scope in GameCommandInterface.
            Trigger(gameID, processID, (item) => item.Callback.TriggerAutoMatchEvent(eventName, arg));
            GameCommandInterface.Instance.TriggerEvent(eventName, arg, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, VoiceUserEventData arg, int gameID = 0, int processID = 0)
        {
            Trigger(gameID, processID, (item) => item.Callback.TriggerEvent(eventName, arg));
            GameCommandInterface.Instance.TriggerEvent(eventName, arg, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, VoiceUserEventData[] arg, int gameID = 0, int processID = 0)
        {
            Trigger(gameID, processID, (item) => item.Callback.TriggerEventArray(eventName, arg));
            GameCommandInterface.Instance.TriggerEvent(eventName, arg, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, int gameID = 0, int processID = 0)
        {
            Trigger(gameID, processID, (item) => item.Callback.TriggerSingleEvent(eventName));
            // This overload has no payload, so null is forwarded as the argument.
            GameCommandInterface.Instance.TriggerEvent(eventName, null, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, string arg, int gameID = 0, int processID = 0)
        {
            Trigger(gameID, processID, (item) => item.Callback.TriggerStringEvent(eventName, arg));
            GameCommandInterface.Instance.TriggerEvent(eventName, arg, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, string[] arg, int gameID = 0, int processID = 0)
        {
            Trigger(gameID, processID, (item) => item.Callback.TriggerStringArrayEvent(eventName, arg));
            GameCommandInterface.Instance.TriggerEvent(eventName, arg, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, Dratavo.Radium.Overlay.GameCommands.RectData rect, int gameID = 0, int processID = 0)
        {
            Trigger(gameID, processID, (item) => item.Callback.TriggerRectEvent(eventName, rect));
            GameCommandInterface.Instance.TriggerEvent(eventName, rect, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, float value, int gameID = 0, int processID = 0)
        {
            Trigger(gameID, processID, (item) => item.Callback.TriggerFloatEvent(eventName, value));
            GameCommandInterface.Instance.TriggerEvent(eventName, value, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void TriggerEvent(string eventName, bool value, int gameID = 0, int processID = 0)
        {
            Trigger(gameID, processID, (item) => item.Callback.TriggerBoolEvent(eventName, value));
            GameCommandInterface.Instance.TriggerEvent(eventName, value, gameID, processID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Trigger(int gameID, int processID, Action<OverlayServiceClient> trigger)
        {
            // Before Start has succeeded, this returns quietly and no overlay client is notified.
            if (Service == null) return;
            foreach (OverlayServiceClient client in Service.Clients)
            {
                try
                {
                    // A filter of 0 matches anything. For example, gameID 0 with processID 1234
                    // reaches every open client whose process Id is 1234, whatever its game.
                    // Clients whose callback channel is not Opened are skipped, not removed.
                    if (((ICommunicationObject)client.Callback).State == CommunicationState.Opened && (gameID == 0 || client.Game.Config.GameID == gameID) && (processID == 0 || client.Game.Process.Id == processID))
                    {
                        trigger(client);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from one client, including one raised while reading its Game
                    // data, is logged and the loop moves on to the next client.
                    Logger.Error(ex);
                }
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetNamedPipeBinding GetBinding()
        {
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            binding.CloseTimeout = TimeSpan.FromSeconds(10);
            binding.OpenTimeout = TimeSpan.FromSeconds(10);
            // With no receive timeout, an idle session is never closed for inactivity.
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.FromMinutes(5);
            // 64 * 1024 * 1024 is 67,108,864 bytes. Buffer and message limits are set to match, so
            // a message up to that size can be both received and buffered.
            binding.MaxBufferPoolSize = 64 * 1024 * 1024;
            binding.MaxBufferSize = 64 * 1024 * 1024;
            binding.MaxReceivedMessageSize = 64 * 1024 * 1024;
            // Transport security and protection are turned off on the pipe.
            binding.Security.Mode = NetNamedPipeSecurityMode.None;
            binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
            return binding;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Start()
        {
            try
            {
                // When restarting, the old host is closed first so it releases the address that
                // the new host opens.
                if (Service != null) {
                    _serviceHost.Close();
                    _serviceHost = null;
                    Service = null;
                }

                // The service captures SynchronizationContext.Current from the calling thread,
                // which is null when there is none.
                Service = new OverlayService(SynchronizationContext.Current);
                // The string passed here is the host's base address. The endpoint address on the
                // next line is resolved against it when it is relative.
                _serviceHost = new ServiceHost(Service, new Uri(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(92702)));
                _serviceHost.AddServiceEndpoint(typeof(IOverlayService), GetBinding(), arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(92776));

                // Exception details are turned on in faults sent to clients, whether or not a
                // debug behavior was already present.
                var metadata = _serviceHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceDebugBehavior>();
                if (metadata == null)
                {
                    _serviceHost.Description.Behaviors.Add(new System.ServiceModel.Description.ServiceDebugBehavior() { IncludeExceptionDetailInFaults = true });
                }
                else
                {
                    if (!metadata.IncludeExceptionDetailInFaults)
                        metadata.IncludeExceptionDetailInFaults = true;
                }

                _serviceHost.Open();
                // The host state is logged after Open so the log shows whether opening succeeded.
                Logger.Info(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(92808) + _serviceHost.State);
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown, so callers of Start get no signal beyond the
                // log and the value of Service.
                Logger.Error(ex);
            }
        }
    }
}
