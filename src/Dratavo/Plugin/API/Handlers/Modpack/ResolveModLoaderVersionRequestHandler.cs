/*
 * Resolves which mod loader version an instance should use for a given Minecraft version. The
 * manifest mod loader entries in the JSON args are copied into the domain ManifestModLoaderEntry
 * type before the modpack instance service is called. The service's result is returned through a
 * typed callback.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    internal class ResolveModLoaderVersionRequestHandler : AsyncApiRequestHandlerBase<ResolveModLoaderVersionRequest>
    {
        private readonly IModpackInstanceService _modpackInstanceService;

        public ResolveModLoaderVersionRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IModpackInstanceService modpackInstanceService,
            IInitializationService initializationService
        ) : base(requestExecutor, initializationService, verifyAPIInitialization: true)
        {
            _modpackInstanceService = modpackInstanceService;
        }

        protected override async Task HandleRequest(ResolveModLoaderVersionRequest request, CancellationToken cancellationToken)
        {
            
            ResolveModLoaderVersionArgs args = ResolveModLoaderVersionArgs.FromJson(request.Args);
            // A missing ManifestModLoaders list becomes an empty one, so the service always gets a
            // non-null list. Each entry keeps only its Id and Primary values. For example, two
            // args entries with only the second marked Primary become two domain entries with the
            // same ids and the same flags.
            var manifestEntries = (args.ManifestModLoaders ?? new List<ResolveModLoaderVersionArgs.ManifestModLoaderEntry>())
                .Select(e => new ManifestModLoaderEntry { Id = e.Id, Primary = e.Primary })
                .ToList();

            // The instance id and the Minecraft version pass through unchanged, next to the
            // converted list.
            var result = await _modpackInstanceService.InternalResolveModLoaderVersionAsync(args.InstanceId, args.McVersion, manifestEntries);

            request.Callback(new CallbackResult<ResolveModLoaderVersionResult>(result));
        }
    }
}
