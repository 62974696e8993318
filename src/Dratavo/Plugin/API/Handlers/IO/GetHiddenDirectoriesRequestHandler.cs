/*
 * Lists the hidden directories under a requested root path through the file system service and
 * returns them as a string array in a successful callback result. Any exception from the service
 * propagates out of the handler before a callback is made.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetHiddenDirectoriesRequestHandler : IORequestHandler<GetHiddenDirectoriesRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public GetHiddenDirectoriesRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileSystemService fileSystemService)
            : base(requestExecutor)
        {
            _fileSystemService = fileSystemService;
        }

        protected override Task HandleRequest(GetHiddenDirectoriesRequest request, CancellationToken cancellationToken)
        {
            // ToArray runs any deferred enumeration here, so the callback carries a finished array
            // and not a lazy sequence.
            var directories = _fileSystemService.GetHiddenDirectories(request.RootPath).ToArray();

            request.Callback(new CallbackResult<string[]>(true) { data = directories });
            return Task.CompletedTask;
        }
    }
}
