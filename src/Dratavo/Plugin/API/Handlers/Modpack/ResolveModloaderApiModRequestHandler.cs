/*
 * Finds the mod loader API mod for an instance through the Minecraft instance service, given the
 * project ids the instance already has. The service returns a nullable pair of project id and file
 * id. That pair is either wrapped in a ResolveModloaderApiModResult or left null, and then sent
 * through the callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Games.Minecraft;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using Dratavo.Radium;
using Dratavo.Radium.Games.Instance;
using System.Threading.Tasks;
using System.Threading;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class ResolveModloaderApiModRequestHandler : AsyncApiRequestHandlerBase<ResolveModloaderApiModRequest>
    {
        private readonly IMinecraftInstanceService _minecraftInstanceService;

        public ResolveModloaderApiModRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IMinecraftInstanceService minecraftInstanceService
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _minecraftInstanceService = minecraftInstanceService;
        }

        protected override async Task HandleRequest(ResolveModloaderApiModRequest request, CancellationToken cancellationToken)
        {
            ResolveModloaderApiModArgs args = ResolveModloaderApiModArgs.FromJson(request.Args);
            
            // Item1 of the returned pair is used as the project id and Item2 as the file id.
            var result = await _minecraftInstanceService.ResolveModloaderApiModAsync(args.InstanceId, args.ExistingProjectIds);
            // A null result is not treated as an error: the callback is still sent, carrying a
            // null payload. For example, a result of (5, 9) becomes ProjectId 5 and FileId 9.
            var modResult = result == null ? null : new ResolveModloaderApiModResult
            {
                ProjectId = result.Value.Item1,
                FileId = result.Value.Item2
            };
            request.Callback(new CallbackResult<ResolveModloaderApiModResult>(modResult));
        }
    }
}
