/*
 * Creates or updates a project operation record sent by a caller. The JSON payload is parsed into
 * UpsertProjectOperationArgs. Its status, project type and operation type integers are each
 * checked against the matching domain enum. Only if all three are defined is a
 * ProjectOperationItem built and saved through IProjectOperationService. The first failing check
 * ends the request with a failure callback that names the field, and nothing is saved.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.Project;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Plugin.API.Requests.Project.Operation;
using Dratavo.Plugin.Request;
using Dratavo.Plugin.App.Services;

namespace Dratavo.Plugin.API.Handlers.Project.Operation
{
    internal class UpsertProjectOperationRequestHandler : IORequestHandler<UpsertProjectOperationRequest>
    {
        private readonly IProjectOperationService _operationService;

        public UpsertProjectOperationRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IProjectOperationService operationService) : base(requestExecutor)
        {
            _operationService = operationService;
        }

        protected override async Task HandleRequest(UpsertProjectOperationRequest request, CancellationToken cancellationToken)
        {
            // Parsing happens before any check, and a malformed payload throws out of the handler
            // without any callback from this method.
            var operationArgs = BaseServiceRequest<UpsertProjectOperationArgs>.FromJson(request.Operation);

            // The value is cast to int because Enum.IsDefined throws when given a value of a
            // different enum type. It returns true only for an exact named member. For example,
            // status 99 fails, the callback carries "Unknown operation status: 99" with reason
            // InvalidOperationStatus, and the method returns.
            if (!Enum.IsDefined(typeof(ProjectOperationStatus), (int)operationArgs.Status))
            {
                request.Callback(new CallbackResult(false, $"Unknown operation status: {operationArgs.Status}", "InvalidOperationStatus"));
                return;
            }
            
            // The checks run in a fixed order: status, then project type, then operation type. A
            // payload with several bad fields therefore reports only the first one.
            if (!Enum.IsDefined(typeof(Dratavo.Domain.Projects.ProjectType), (int)operationArgs.ProjectType))
            {
                request.Callback(new CallbackResult(false, $"Unknown project type: {operationArgs.ProjectType}", "InvalidProjectType"));
                return;
            }

            if (!Enum.IsDefined(typeof(Dratavo.Domain.Projects.Operation.ProjectOperationType), (int)operationArgs.OperationType))
            {
                request.Callback(new CallbackResult(false, $"Unknown operation type: {operationArgs.OperationType}", "InvalidOperationType"));
                return;
            }
            
            // The enum casts here are the same ones validated above, so each converted value names
            // a defined member.
            var operation = new ProjectOperationItem(
                operationArgs.OperationId,
                operationArgs.GameId,
                operationArgs.ProjectId,
                operationArgs.FileId, 
                operationArgs.Title,
                (ProjectOperationStatus)operationArgs.Status,
                operationArgs.Author,
                operationArgs.ThumbnailUrl,
                operationArgs.InstanceId,
                (Dratavo.Domain.Projects.ProjectType)operationArgs.ProjectType, 
                operationArgs.FileName, 
                operationArgs.CanRetry,
                (Dratavo.Domain.Projects.Operation.ProjectOperationType)operationArgs.OperationType
            );

            // Saving is awaited before the success callback, so a save failure throws instead of
            // reporting true.
            await _operationService.SaveOperationAsync(operation);

            request.Callback(new CallbackResult(true, "", ""));
        }
    }
}
