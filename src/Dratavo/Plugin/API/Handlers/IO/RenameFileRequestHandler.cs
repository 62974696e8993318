/*
 * Renames a file from Source to Destination through the file system service and sends a success
 * callback once that call returns. Any exception from the rename propagates out of the handler
 * without a callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class RenameFileRequestHandler : IORequestHandler<RenameFileRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public RenameFileRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileSystemService fileService) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(RenameFileRequest request, CancellationToken cancellationToken)
        {
            _fileSystemService.Rename(request.Source, request.Destination);

            request.Callback(new CallbackResult(true));
            return Task.CompletedTask;
        }
    }
}
