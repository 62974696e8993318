/*
 * Four handlers share ModpackSeamRequestHandler, which holds the instance service and fixes the
 * long-running flag. Each one parses its request's JSON arguments and awaits one instance-service
 * call with the parsed values. The call's result is then returned through a typed callback. The
 * handlers cover install preparation, custom instance creation, update preparation and modpack
 * file lookup.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    /// <summary>
    /// Has no service field or flag of its own. The base class supplies both.
    /// </summary>
    class ModpackInstallPrepareRequestHandler : ModpackSeamRequestHandler<ModpackInstallPrepareRequest>
    {
        public ModpackInstallPrepareRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpackInstanceService modpackInstanceService)
            : base(requestExecutor, initializationService, modpackInstanceService)
        {
        }

        protected override async Task HandleRequest(ModpackInstallPrepareRequest request, System.Threading.CancellationToken cancellationToken)
        {
            ModpackInstallPrepareArgs args = ModpackInstallPrepareArgs.FromJson(request.Args);
            // Only the project and file identifiers are sent. No instance exists yet at this
            // stage.
            ModpackInstallPrepareResult result = await _modpackInstanceService.InternalModpackInstallPrepareAsync(args.ProjectId, args.FileId);
            request.Callback(new CallbackResult<ModpackInstallPrepareResult>(result));
        }
    }

    /// <summary>
    /// Creates a custom instance from a name, game, author, game version, profile image path and
    /// group.
    /// </summary>
    class CreateCustomInstanceRequestHandler : ModpackSeamRequestHandler<CreateCustomInstanceRequest>
    {
        public CreateCustomInstanceRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpackInstanceService modpackInstanceService)
            : base(requestExecutor, initializationService, modpackInstanceService)
        {
        }

        protected override async Task HandleRequest(CreateCustomInstanceRequest request, System.Threading.CancellationToken cancellationToken)
        {
            CreateCustomInstanceArgs args = CreateCustomInstanceArgs.FromJson(request.Args);
            // The six parsed values are passed in this order. Swapping two arguments of the same
            // type would not be caught by the compiler.
            CreateCustomInstanceResult result = await _modpackInstanceService.InternalCreateCustomInstanceAsync(args.Name, args.GameId, args.Author, args.GameVersion, args.ProfileImagePath, args.GroupId);
            request.Callback(new CallbackResult<CreateCustomInstanceResult>(result));
        }
    }

    /// <summary>
    /// Prepares an update for an existing modpack, identified by its modpack identifier alone.
    /// </summary>
    class ModpackUpdatePrepareRequestHandler : ModpackSeamRequestHandler<ModpackUpdatePrepareRequest>
    {
        public ModpackUpdatePrepareRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpackInstanceService modpackInstanceService)
            : base(requestExecutor, initializationService, modpackInstanceService)
        {
        }

        protected override async Task HandleRequest(ModpackUpdatePrepareRequest request, System.Threading.CancellationToken cancellationToken)
        {
            // ModpackIdArgs carries just the modpack identifier, unlike the project and file pair
            // the other handlers here parse.
            ModpackIdArgs args = ModpackIdArgs.FromJson(request.Args);
            ModpackUpdatePrepareResult result = await _modpackInstanceService.InternalModpackUpdatePrepareAsync(args.ModpackId);
            request.Callback(new CallbackResult<ModpackUpdatePrepareResult>(result));
        }
    }

    /// <summary>
    /// Looks up a modpack file by project and file identifier and returns the service's file
    /// result.
    /// </summary>
    class GetModpackFileRequestHandler : ModpackSeamRequestHandler<GetModpackFileRequest>
    {
        public GetModpackFileRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IInitializationService initializationService,
            IModpackInstanceService modpackInstanceService)
            : base(requestExecutor, initializationService, modpackInstanceService)
        {
        }

        protected override async Task HandleRequest(GetModpackFileRequest request, System.Threading.CancellationToken cancellationToken)
        {
            GetModpackFileArgs args = GetModpackFileArgs.FromJson(request.Args);
            // Awaited like the others. If the call throws, no callback is sent from this method.
            ModpackFileResult result = await _modpackInstanceService.InternalGetModpackFileAsync(args.ProjectId, args.FileId);
            request.Callback(new CallbackResult<ModpackFileResult>(result));
        }
    }
}
