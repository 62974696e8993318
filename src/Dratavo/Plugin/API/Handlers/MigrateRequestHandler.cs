/*
 * Runs the migration for an incoming MigrateRequest by awaiting the initialization service, then
 * reports success through the request's callback. The request's OverrideExisting flag is passed
 * straight through to the migration.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Common;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.App.Services;
using FenlaLia.Contract;

namespace Dratavo.Plugin.API.Handlers
{
    internal class MigrateRequestHandler : AsyncApiRequestHandlerBase<MigrateRequest>
    {
        private readonly IInitializationService _initializationService;

        public MigrateRequestHandler(
            IRequestExecutor requestExecutor,
            IInitializationService initializationService) : base(requestExecutor, initializationService, false)
        {
            _initializationService = initializationService;
        }

        protected override async Task HandleRequest(MigrateRequest request, CancellationToken cancellationToken)
        {
            // The callback below runs only after this await finishes, so a migration that throws
            // skips the success report.
            await _initializationService.MigrateTwitchAsync(request.OverrideExisting);
            request.Callback(new CallbackResult(true));
        }
    }
}
