/*
 * Abstract base for modpack handlers whose requests derive from ModpackSeamRequest. It stores the
 * instance service for subclasses and always passes true as the long-running flag to the
 * request-handler base.
 */
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;


namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal abstract class ModpackSeamRequestHandler<TRequest> : AsyncApiRequestHandlerBase<TRequest>
        where TRequest : ModpackSeamRequest
    {
        /// <summary>
        /// Protected so that derived handlers call the service directly without declaring their own
        /// field.
        /// </summary>
        protected readonly Domain.Modpacks.IModpackInstanceService _modpackInstanceService;

        protected ModpackSeamRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            Domain.Modpacks.IModpackInstanceService modpackInstanceService)
            : base(requestExecutor, initializationService, true)
        {
            _modpackInstanceService = modpackInstanceService;
        }
    }
}
