using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Dratavo.Plugin.Host.Communication
{
    /// <summary>
    /// Communication sender abstraction. Specifies the contract to be
    /// used when a host container will attempt to send a response.
    /// </summary>
    public interface ISender
    {
        /// <summary>
        /// Sends to every connected client.
        /// </summary>
        Task SendAsync(JObject message);

        /// <summary>
        /// Sends only to the client with the given session id.
        /// </summary>
        Task SendAsync(string clientSessionId,JObject message);
    }
}
