using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Domain.Modpacks;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    /// <summary>
    /// Creates a modpack instance under a profile name that does not clash with existing profiles,
    /// and returns the mapped instance.
    /// </summary>
    internal class CreateModpackRequestHandler : AsyncApiRequestHandlerBase<CreateModpackRequest>
    {
        private readonly ICustomProfileNameValidator _customProfileNameValidator;
        private readonly IModpackInstanceService _modpackInstanceService;
        private readonly IModelMapper _modelMapper;
        public CreateModpackRequestHandler(IExclusiveRequestExecutor requestExecutor, IInitializationService initializationService, ICustomProfileNameValidator customProfileNameValidator, IModpackInstanceService modpackInstanceService, IModelMapper modelMapper)
            : base(requestExecutor, initializationService, true)
        {
            _customProfileNameValidator = customProfileNameValidator;
            _modpackInstanceService = modpackInstanceService;
            _modelMapper = modelMapper;
        }

        protected async override Task HandleRequest(CreateModpackRequest request, CancellationToken cancellationToken)
        {
            // The requested name may be adjusted here to make it unique, and that adjusted name is
            // the one used to create the modpack.
            var name = await _customProfileNameValidator.GetUniqueProfileNameAsync(request.Name);
            var createModpackResult = await _modpackInstanceService.CreateModpackInstanceAsync(name, request.GameId, request.ProjectId, request.FileId, request.GameVersion, request.GameVersionTypeId, request.Author, request.ManifestImage, request.TempFolderPath);
            // The unique name is also stored as the modpack id on the result.
            createModpackResult.ModpackId = name;
            // Only the created item is mapped and returned to the caller, not the whole result
            // object.
            request.Callback(new CallbackResult<ModpackInstanceModel>(_modelMapper.Map<ModpackInstanceModel>(createModpackResult.ResultItem)));
        }
    }
}
