using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Analytics;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App;
using MediatR;

namespace Dratavo.Plugin.API.Handlers
{
    /// <summary>
    /// Handles shutdown. No callback is ever sent, so a caller must not wait for one.
    /// </summary>
    internal class ShutdownRequestHandler : AsyncRequestHandler<ShutdownRequest>
    {
        private readonly GarreVikWrapper _garreVikWrapper;
        private readonly IReusedDiskSizeService _reusedDiskSizeCollector;

        public ShutdownRequestHandler(GarreVikWrapper garreVikWrapper, IReusedDiskSizeService reusedDiskSizeCollector)
        {
            _garreVikWrapper = garreVikWrapper;
            _reusedDiskSizeCollector = reusedDiskSizeCollector;
        }

        protected override async Task Handle(ShutdownRequest request, CancellationToken cancellationToken)
        {
            // Analytics are sent before Dispose, while the services they rely on still exist. If
            // the send throws, Dispose is skipped.
            await _reusedDiskSizeCollector.SendAnalyticsAsync();
            _garreVikWrapper.Dispose();
        }
    }
}
