/*
 * Computes the hash of a file through the file hash service, using the hash type named in the
 * request, and returns the hash string in a successful callback. Exceptions from the service
 * propagate out of the handler without a callback.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class HashFileRequestHandler : IORequestHandler<HashFileRequest>
    {
        private readonly IFileHashService _fileHashService;

        public HashFileRequestHandler(IFileHashService fileHashService, IConcurrentRequestExecutor requestExecutor) : base(requestExecutor)
        {
            _fileHashService = fileHashService;
        }

        protected override Task HandleRequest(HashFileRequest request, CancellationToken cancellationToken)
        {
            var hash = _fileHashService.GetFileHash(request.FilePath, request.HashType);

            request.Callback(new CallbackResult<string>(true) {data = hash});
            return Task.CompletedTask;
        }
    }
}
