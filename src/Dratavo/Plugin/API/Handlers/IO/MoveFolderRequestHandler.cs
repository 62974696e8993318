/*
 * Moves a folder through the file system service and reports the outcome by callback. A disk-full
 * failure is logged and answered with a failure result naming both paths and the
 * NotEnoughSpaceOnTheDisk reason, while any other exception propagates out of the handler.
 */
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class MoveFolderRequestHandler : IORequestHandler<MoveFolderRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public MoveFolderRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileSystemService fileService) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override async Task HandleRequest(MoveFolderRequest request, CancellationToken cancellationToken)
        {
            try
            {
                await _fileSystemService.MoveDirectoryAsync(request.Source, request.Destination, true);
            }
            catch (System.Exception exception) when (Utility.IsExceptionIsDiskFull(exception))
            {
                Logger.Error(exception, "Disk full moving folder: " + request.Source + " to " + request.Destination);

                // Unlike the retrying move handler, which throws a ReasonException, this handler
                // answers disk-full with a failure callback and returns, so the success callback
                // below is skipped.
                request.Callback(new CallbackResult(false, "Failed to move folder: " + request.Source + " to " + request.Destination, FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString()));

                return;
            }

            request.Callback(new CallbackResult(true));
        }
    }
}
