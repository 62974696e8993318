/*
 * Repairs folder permissions for one game instance and reports whether it worked. The string id is
 * parsed as a Guid and looked up, and the instance's callback-style RepairFolderPermissions is
 * wrapped in an awaitable task whose result becomes the callback's success flag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Radium.Games.Instance;
using FenlaLia.Contract;
using Dratavo.Plugin.API.Requests.GameInstance;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.GameInstance
{
    internal class RepairFolderPermissionsRequestHandler : AsyncApiRequestHandlerBase<RepairFolderPermissionsRequest>
    {
        private readonly IGameInstanceRepository _gameInstanceRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="RepairFolderPermissionsRequestHandler" /> class.
        /// </summary>
        public RepairFolderPermissionsRequestHandler(
            IExclusiveRequestExecutor requestExecutor,
            IGameInstanceRepository gameInstanceRepository,
            IInitializationService initializationService)
            : base(requestExecutor, initializationService)
        {
            _gameInstanceRepository = gameInstanceRepository;
        }

        protected override async Task HandleRequest(RepairFolderPermissionsRequest request, CancellationToken cancellationToken)
        {
            var result = await RepairFolderPermissionsAsync(request.GameInstanceID);
            request.Callback(new CallbackResult(result));
        }

        private async Task<bool> RepairFolderPermissionsAsync(string guid)
        {
            // new Guid throws on a string that isn't a Guid; a well-formed id with no instance
            // gives false instead.
            if (!_gameInstanceRepository.TryGet(new Guid(guid), out var gameInstance))
            {
                return false;
            }

            var repaired = new TaskCompletionSource<bool>();
            // TrySetResult keeps a second callback call from throwing, and the error argument is
            // dropped, so the caller only learns success or failure.
            gameInstance.RepairFolderPermissions((success, error) => repaired.TrySetResult(success));
            // This await completes only once the repair callback has fired.
            return await repaired.Task;
        }
    }
}
