/*
 * Calls the file system service's Replace with the request's Source and Destination paths and
 * sends a success callback once it returns. Any exception from Replace propagates out of the
 * handler without a callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class ReplaceFileRequestHandler : IORequestHandler<ReplaceFileRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public ReplaceFileRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileSystemService fileService) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(ReplaceFileRequest request, CancellationToken cancellationToken)
        {
            _fileSystemService.Replace(request.Source, request.Destination);

            request.Callback(new CallbackResult(true));
            return Task.CompletedTask;
        }
    }
}
