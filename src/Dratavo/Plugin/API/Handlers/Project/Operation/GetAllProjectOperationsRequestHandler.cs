/*
 * Reads every stored project operation and returns them as ProjectOperationItemModel records. The
 * repository supplies the domain items, and IProjectOperationItemMapper converts them into the
 * contract models handed to the callback. Like the other repository-backed operation handlers, it
 * runs under a concurrent executor rather than an exclusive one.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.AppService.Operation;
using FenlaLia.Contract;
using FenlaLia.Contract.Project;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Plugin.API.Requests.Project.Operation;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.Project.Operation
{
    internal class GetAllProjectOperationsRequestHandler : IORequestHandler<GetAllProjectOperationsRequest>
    {
        private readonly IProjectOperationRepository _operationRepository;
        private readonly IProjectOperationItemMapper _projectOperationItemMapper;

        public GetAllProjectOperationsRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IProjectOperationRepository operationRepository,
            IProjectOperationItemMapper projectOperationItemMapper) : base(requestExecutor)
        {
            _operationRepository = operationRepository;
            _projectOperationItemMapper = projectOperationItemMapper;
        }
        
        protected override async Task HandleRequest(GetAllProjectOperationsRequest request, CancellationToken cancellationToken)
        {
            var operations = await _operationRepository.GetAllAsync();
            // Mapping happens after the repository call completes. The caller therefore receives a
            // single snapshot taken when GetAllAsync finished.
            var models = _projectOperationItemMapper.Map(operations);
            // The models are placed in the data property, and the reply is always a success with
            // empty error fields.
            request.Callback(new CallbackResult<ProjectOperationItemModel[]>(true, "", "")
            {
                data = models
            });
        }
    }
}
