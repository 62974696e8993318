/*
 * Declares one asynchronous TCP exchange: send a request, read a framed reply, then send a
 * follow-up, all within a timeout.
 */
using System.Threading.Tasks;

namespace Dratavo.Server.Communication.Networking
{
	public interface ITcpRoundTripService
	{
		Task<TcpRoundTripResult> SendFramedRoundTrip(string host, int port, byte[] requestBytes, byte[] followUpBytes, int timeoutMs);
	}
}
