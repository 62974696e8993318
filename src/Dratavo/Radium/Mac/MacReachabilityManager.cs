/*
 * Watches the reachability of a few named hosts with SystemConfiguration and exposes one combined
 * answer. Initialize registers the hosts once per process. Each Host updates its Reachable flag
 * from reachability callbacks, and IsMacReachable combines the network entry with the service host
 * entry.
 */
using System;
using System.Collections.Generic;

using Dratavo.Common.Base;
using Dratavo.Radium.Networking;
using Dratavo.Logging;

using System.Net;
using SystemConfiguration;

namespace Dratavo.Radium.Mac
{
	public class MacReachabilityManager : BaseSingleton<MacReachabilityManager>
	{
		static bool Initialized;

		class Host
		{
			public NetworkReachability Reachability;
			public Action<bool> OnNetworkChanged;
			/// <summary>
			/// Starts true, so a host counts as reachable until a callback reports otherwise.
			/// </summary>
			public bool _reachable = true;
			public bool Reachable
			{
				get
				{
					return _reachable;
				}
				set
				{
					if (_reachable != value)
					{
						_reachable = value;

						// The callback and the log line run only on a change and only when a
						// callback was given, so the hosts created with null change silently.
						if (OnNetworkChanged != null)
						{
							OnNetworkChanged(_reachable);
							Logger.Info("[MacReachabilityManager] " + Address + " Test: " + (Reachable ? "Connected" : "No Connection Available."));
						}
					}
				}
			}

			public string Address { get; set; }

			public Host(string addr, Action<bool> onChanged)
			{
				Address = addr;
				OnNetworkChanged = onChanged;

				Reachability = new NetworkReachability(Address);
				Reachability.SetNotification(flags => {
					// Requires the Reachable flag and no ConnectionRequired flag; a host that
					// needs a connection established first counts as unreachable.
					Reachable = flags.HasFlag(NetworkReachabilityFlags.Reachable) && !flags.HasFlag(NetworkReachabilityFlags.ConnectionRequired);
				});
				Reachability.Schedule();
			}
		}

		Dictionary<string, Host> connectionsByName = new Dictionary<string, Host>();

		public MacReachabilityManager()
		{
			Initialize();
		}

		public void Initialize()
		{
			if (Initialized)
			{
				return;
			}

			Initialized = true;

			// check if network cable is connected
			CreateReachability("Network", IPAddress.Any.ToString(), null);
			CreateReachability("Google", "www.google.com", null);
			// check if service host can be reached
			string Address = ServiceConstants.AddonServiceHost.Replace("https://", "");
			Address = Address.Replace("/", "");
			CreateReachability("ServiceHost", Address, connected =>
			{

			});
		}

		public void CreateReachability(string name, string ipAddr, Action<bool> OnChanged = null)
		{
			try
			{
				Host Host = new Host(ipAddr, OnChanged);

				// A failure here, including a duplicate name from Dictionary.Add, is logged and
				// the host is not stored.
				connectionsByName.Add(name, Host);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "[MacReachabilityManager] Unable to create reachability for " + name);
			}
		}

		public bool IsMacReachable()
		{
			// The indexers throw KeyNotFoundException if either entry was not stored.
			return (connectionsByName["ServiceHost"].Reachable && connectionsByName["Network"].Reachable);
		}
	}
}
