/*
 * Reports a directory's total size. The file-system service supplies the directory info, and the
 * GetDirectorySize extension computes the size, which is returned as totalSizeInBytes.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Common.Extensions;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetDirectoryInfoRequestHandler : IORequestHandler<GetDirectoryInfoRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public GetDirectoryInfoRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IFileSystemService fileService
        ) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(GetDirectoryInfoRequest request, CancellationToken cancellationToken)
        {
            // Nothing is caught, so an exception from GetDirectoryInfo or GetDirectorySize skips
            // the callback and propagates.
            var directorySize = _fileSystemService.GetDirectoryInfo(request.Path).GetDirectorySize();

            // The size is wrapped in an anonymous object, so data carries one named property
            // rather than a bare number.
            request.Callback(new CallbackResult<object>(true)
            {
                data = new
                {
                    totalSizeInBytes = directorySize
                }
            });

            return Task.CompletedTask;
        }
    }
}
