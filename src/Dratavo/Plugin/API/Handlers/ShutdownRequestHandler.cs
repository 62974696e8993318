using System.Threading;
using System.Threading.Tasks;
using Dratavo.Domain.Analytics;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App;
using Dratavo.Plugin.App.Services;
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
        private readonly IInitializationService _initializationService;

        public ShutdownRequestHandler(GarreVikWrapper garreVikWrapper, IReusedDiskSizeService reusedDiskSizeCollector, IInitializationService initializationService)
        {
            _garreVikWrapper = garreVikWrapper;
            _reusedDiskSizeCollector = reusedDiskSizeCollector;
            _initializationService = initializationService;
        }

        protected override async Task Handle(ShutdownRequest request, CancellationToken cancellationToken)
        {
            // Analytics are sent before Dispose, while the services they rely on still exist. If
            // the send throws, Dispose still runs. Before init the network manager is not
            // set up, so nothing is sent.
            try
            {
                if (_initializationService.IsInitialized)
                {
                    await _reusedDiskSizeCollector.SendAnalyticsAsync();
                }
            }
            finally
            {
                _garreVikWrapper.Dispose();
            }
        }
    }
}
