/*
 * Answers a request for the window at a screen point. The injected detector is asked about the
 * request's X and Y, and the window type and active flag it reports are passed back through the
 * request's callback as a successful ForegroundWindowModel. The base class receives the exclusive
 * executor and the initialization service, with verifyAPIInitialization set to true.
 */
using FenlaLia.Contract;
using Dratavo.Platform.Adapter.ForegroundDetection;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers
{
    internal class GetForegroundWindowRequestHandler : AsyncApiRequestHandlerBase<GetForegroundWindowRequest>
    {
        private readonly IForegroundWindowDetector _foregroundWindowDetector;

        public GetForegroundWindowRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IForegroundWindowDetector foregroundWindowDetector, 
            IInitializationService initializationService) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _foregroundWindowDetector = foregroundWindowDetector;
        }

        protected override Task HandleRequest(GetForegroundWindowRequest request, CancellationToken cancellationToken)
        {
            // The method is not async, so an exception from Detect is thrown straight to the
            // caller rather than returned in a faulted Task, and the callback is then not called.
            var detectionResult = _foregroundWindowDetector.Detect(request.X, request.Y);

            var callbackResult = new CallbackResult<ForegroundWindowModel>(success: true)
            {
                data = new ForegroundWindowModel(detectionResult.WindowType, detectionResult.IsActive)
            };
            // The callback runs before the already completed Task is returned.
            request.Callback(callbackResult);

            return Task.CompletedTask;
        }
    }
}
