/*
 * Reports the free space on the drive holding the request's path. The value is read from
 * AvailableFreeSpace on the drive info the file-system service returns, and sent as bytesFree.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class GetDriveInfoRequestHandler : IORequestHandler<GetDriveInfoRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public GetDriveInfoRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IFileSystemService fileService
        ) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(GetDriveInfoRequest request, CancellationToken cancellationToken)
        {
            // If GetDriveInfo or the property read throws, no callback is sent and the exception
            // propagates.
            var driveFreeSpace = _fileSystemService.GetDriveInfo(request.Path).AvailableFreeSpace;

            request.Callback(new CallbackResult<object>(true)
            {
                data = new
                {
                    bytesFree = driveFreeSpace
                }
            });

            return Task.CompletedTask;
        }
    }
}
