/*
 * Handles a create-folder request by asking the file system service to create the folder and
 * answering through the request's callback. A disk-full exception becomes a failure callback with
 * the NotEnoughSpaceOnTheDisk reason, while any other exception propagates out of HandleRequest
 * with no callback from this method.
 */
using System;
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
    /// <summary>
    /// Creates a folder; only the disk-full case is reported as a handled failure.
    /// </summary>
    internal class CreateFolderRequestHandler : IORequestHandler<CreateFolderRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public CreateFolderRequestHandler(
          IConcurrentRequestExecutor requestExecutor,
          IFileSystemService fileService
        ) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(CreateFolderRequest request, CancellationToken cancellationToken)
        {
            try
            {
                _fileSystemService.CreateFolder(request.Folder);
            }
            catch(Exception ex) when (ex.IsExceptionIsDiskFull())
            {
                Logger.Error(ex, "Disk full creating folder: " + request.Folder);
                // The reason goes out as the enum member's name, not its number, and the return
                // stops the success callback below from also firing.
                request.Callback(new(false, "Failed to create folder: " + request.Folder, FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString()));
                return Task.CompletedTask;
            }

            request.Callback(new(true));
            return Task.CompletedTask;
        }
    }
}
