/*
 * Handles a copy-file request by parsing its JSON arguments, asking the file system service to
 * copy the file, and reporting the outcome through the request callback, with disk-full failures
 * mapped to a specific error reason.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using IFileSystemService = Dratavo.Domain.IO.IFileSystemService;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    /// <summary>
    /// Copies one file using JSON-encoded arguments for source, destination and overwrite.
    /// </summary>
    internal class CopyFileRequestHandler : IORequestHandler<CopyFileRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public CopyFileRequestHandler(
          IConcurrentRequestExecutor requestExecutor,
          IFileSystemService fileService
        ) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(CopyFileRequest request, CancellationToken cancellationToken)
        {
            // Parsing happens before the try, so bad JSON is not turned into a disk-full result.
            var copyFileArgs = CopyFileArgs.FromJson(request.CopyFileArgs);

            try
            {
                // Only disk-full errors are caught here; any other exception from the copy leaves
                // this method without a callback, so the success callback below is reached only
                // when the copy returns normally.
                _fileSystemService.CopyFile(copyFileArgs.Source, copyFileArgs.Destination, copyFileArgs.Overwrite);
            }
            catch (Exception ex) when (ex.IsExceptionIsDiskFull())
            {
                Logger.Error(ex, "Disk full copying file: " + copyFileArgs.Source + " to " + copyFileArgs.Destination);
                request.Callback(new(false, "Failed to copy file to " + copyFileArgs.Destination, FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString()));
                // Returning here keeps the success callback below from firing after the failure
                // was already reported.
                return Task.CompletedTask;
            }

            request.Callback(new(true));

            return Task.CompletedTask;
        }
    }
}
