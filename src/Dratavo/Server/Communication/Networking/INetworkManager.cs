/*
 * Declares a network monitor that is initialized with host names and exposes online and offline
 * flags, plus four connection states.
 */
using System.Collections.Generic;

namespace Dratavo.Server.Communication.Networking
{
	public interface INetworkManager
	{
		void Initialize(IEnumerable<string> hosts);
		bool IsOffline { get; }
		bool IsOnline { get; }
	}

	public enum NetworkStatusType
	{
		Connected,
		Reconnecting,
		Disconnected,
		Offline
	}
}
