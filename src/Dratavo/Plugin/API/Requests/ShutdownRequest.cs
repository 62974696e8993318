/*
 * A MediatR request with no data and no result callback.
 */
using MediatR;

namespace Dratavo.Plugin.API.Requests
{
    internal class ShutdownRequest : IRequest
    {
    }
}
