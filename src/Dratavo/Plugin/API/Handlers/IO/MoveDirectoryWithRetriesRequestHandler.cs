/*
 * Moves a directory through the file system service's retrying move and turns every failure into a
 * ReasonException named after an OperationErrorReason. This lets callers tell out-of-space,
 * permission and general IO failures apart. The success callback is sent only after the move
 * completes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Common.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.Domain.IO;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Radium.Utilities;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class MoveDirectoryWithRetriesRequestHandler : IORequestHandler<MoveDirectoryWithRetriesRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public MoveDirectoryWithRetriesRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileSystemService fileService)
            : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override async Task HandleRequest(MoveDirectoryWithRetriesRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // The fixed values 5 and 500 are passed to the service unchanged.
                await _fileSystemService.MoveDirectoryWithRetriesAsync(request.Source, request.Destination, 5, 500);
            }
            catch (Exception exception) when (Utility.IsExceptionIsDiskFull(exception))
            {
                // The disk-full filter is tested first, so such exceptions never reach the general
                // catch below, which would label them as permission or IO errors.
                throw new ReasonException(OperationErrorReason.NotEnoughSpaceOnTheDisk.ToString(), exception.Message);
            }
            catch (Exception exception)
            {
                // Any other exception is classified by FileErrorHelper: permission-related
                // failures become Permissions and the rest become IOException. The message is
                // kept, but the original exception is not attached.
                var reason = FileErrorHelper.IsPermissionRelated(exception) ? OperationErrorReason.Permissions : OperationErrorReason.IOException;
                throw new ReasonException(reason.ToString(), exception.Message);
            }

            request.Callback(new CallbackResult(true));
        }
    }
}
