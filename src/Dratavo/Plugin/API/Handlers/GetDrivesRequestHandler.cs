/*
 * Handles GetDrivesRequest by collecting the drive models from DrivesService into an array and
 * sending them through the request's callback, inside a CallbackResult whose first argument is
 * true. Passing false to the base skips the initialization check, and any exception falls to the
 * base handler's error path.
 */
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.Request;
using Dratavo.Radium.DesktopService.Features.Mods;
using Dratavo.Radium.DesktopService.Features.Mods.Models;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers
{
    internal class GetDrivesRequestHandler : AsyncApiRequestHandlerBase<GetDrivesRequest>
    {
        private readonly DrivesService _drivesService;

        public GetDrivesRequestHandler(IExclusiveRequestExecutor requestExecutor
            , DrivesService drivesService
            , App.Services.IInitializationService initializationService)
            : base(requestExecutor, initializationService, false)
        {
            _drivesService = drivesService;
        }

        protected override Task HandleRequest(GetDrivesRequest request, CancellationToken cancellationToken)
        {
            var response = _drivesService.FromDriveInfo().ToArray();

            request.Callback.Invoke(new CallbackResult<StorageDriveModel[]>(true, "", "")
            {
                data = response
            });
            // The work is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }
    }
}
