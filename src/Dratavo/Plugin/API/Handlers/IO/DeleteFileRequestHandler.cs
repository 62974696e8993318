/*
 * Deletes the file at the request's path through the file-system service and reports success. Here
 * the executor is the second constructor argument, after the service.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class DeleteFileRequestHandler : IORequestHandler<DeleteFileRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public DeleteFileRequestHandler(
            IFileSystemService fileSystemService,
            IConcurrentRequestExecutor requestExecutor
        ) : base(requestExecutor)
        {
            _fileSystemService = fileSystemService;
        }

        protected override Task HandleRequest(
            DeleteFileRequest request,
            CancellationToken cancellationToken
        )
        {
            _fileSystemService.DeleteFile(request.FilePath);

            // The callback is sent only after DeleteFile returns; a thrown exception bypasses it
            // and propagates out of HandleRequest.
            request.Callback(new(true));

            return Task.CompletedTask;
        }
    }
}
