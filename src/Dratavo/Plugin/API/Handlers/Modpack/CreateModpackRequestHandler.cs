using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Minecraft.Profile;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Create;
using Dratavo.Model.Mapping;
using Dratavo.Plugin.API.Requests.Modpack;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Modpack
{
    /// <summary>
    /// Creates a modpack from the request's data (mapped onto CreateModpackArgs) and returns the id
    /// of the modpack being created.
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
            var requestModel = BaseServiceRequest<CreateModpackRequestModel>.FromJson(request.DataObj);
            // The profile install is queued; the callback carries the id of the modpack it creates.
            var modpackId = await _modpackInstanceService.CreateModpackAsync(_modelMapper.Map<CreateModpackArgs>(requestModel));
            request.Callback(new CallbackResult<string>(modpackId));
        }
    }
}
