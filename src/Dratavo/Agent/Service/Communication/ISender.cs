/*
 * Sending contract: one overload takes no target, and the other takes a client session id.
 */
using System.Threading.Tasks;

namespace Dratavo.Agent.Service.Communication {
    public interface ISender {
        Task SendAsync(object message);
        Task SendAsync(string clientSessionId, object message);
    }
}
