using System.Linq;
using System.Net.NetworkInformation;

namespace Dratavo.Common.Network
{
	public static class PortChecker
	{
		/// <summary>
		/// Counts only listening TCP and UDP ports, so outgoing connections are ignored. The port
		/// can still be taken before the caller binds it.
		/// </summary>
		public static bool IsPortAvailable(int port)
		{
			IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
			
			// Check active listeners
			var tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();
			var udpConnInfoArray = ipGlobalProperties.GetActiveUdpListeners();

			// Returns false if there is at least one listener, using the specified port, that we found.
			bool tcpStatus = tcpConnInfoArray.All(endpoint => endpoint.Port != port);
			bool udpStatus = udpConnInfoArray.All(endpoint => endpoint.Port != port);

			return tcpStatus && udpStatus;
		}
	}
}
