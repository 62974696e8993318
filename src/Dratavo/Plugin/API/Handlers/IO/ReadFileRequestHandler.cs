/*
 * Reads a file's text through the file system service and answers every outcome by callback
 * instead of throwing. It returns the contents on success, FileAccessDenied with the exception
 * message on an access error, and GeneralError with the file path on any other failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.App.Services;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    /// <summary>
    /// Unlike its IO siblings, this handler derives from AsyncApiRequestHandlerBase and takes an
    /// exclusive request executor plus the initialization service.
    /// </summary>
    internal class ReadFileRequestHandler : AsyncApiRequestHandlerBase<ReadFileRequest>
    {
        private readonly IFileSystemService _fileSystemService;

        public ReadFileRequestHandler(IExclusiveRequestExecutor requestExecutor,IInitializationService initializationService, IFileSystemService fileService)
            : base(requestExecutor, initializationService)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(ReadFileRequest request, CancellationToken cancellationToken)
        {
            string filedata = null;

            try
            {
                filedata = _fileSystemService.ReadFile(request.FilePath);
                request.Callback(new CallbackResult<string>(true) {data = filedata});
            }
            catch (UnauthorizedAccessException uae)
            {
                // This more specific catch must come before the general one, or access errors
                // would be reported as GeneralError.
                request.Callback(new CallbackResult(false, uae.Message, FileSystemErrorReason.FileAccessDenied.ToString()));
            }
            catch (Exception)
            {
                request.Callback(new CallbackResult(false, "Failed reading file " + request.FilePath, FileSystemErrorReason.GeneralError.ToString()));
            }

            return Task.CompletedTask;
        }
    }
}
