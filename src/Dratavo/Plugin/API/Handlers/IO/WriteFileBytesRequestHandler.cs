/*
 * Writes bytes decoded from a Base64 string to a file through the file system service. A disk-full
 * failure is logged and answered with a NotEnoughSpaceOnTheDisk failure callback, and any other
 * exception propagates out of the handler.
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
    internal class WriteFileBytesRequestHandler : IORequestHandler<WriteFileBytesRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public WriteFileBytesRequestHandler(IConcurrentRequestExecutor requestExecutor, IFileSystemService fileService) : base(requestExecutor)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(WriteFileBytesRequest request, CancellationToken cancellationToken)
        {
            var args = WriteFileBytesArgs.FromJson(request.WriteFileBytesArgs);

            try
            {
                // Decoding runs inside the try, but a malformed Base64 string raises a
                // FormatException that fails the disk-full filter and propagates out.
                _fileSystemService.WriteFileBytes(args.FilePath, Convert.FromBase64String(args.Base64));
            }
            catch (Exception exception) when (Utility.IsExceptionIsDiskFull(exception))
            {
                Logger.Error(exception, "Disk full writing file: " + args.FilePath);

                request.Callback(new CallbackResult(false, "Failed to write file " + args.FilePath, FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString()));

                // The method is not async, so each exit returns the completed task itself.
                // Returning here skips the success callback.
                return Task.CompletedTask;
            }

            request.Callback(new CallbackResult(true));
            return Task.CompletedTask;
        }
    }
}
