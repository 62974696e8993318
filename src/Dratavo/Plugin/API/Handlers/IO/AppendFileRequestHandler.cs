/*
 * Appends the request's content to a file through the file-system service and reports the outcome
 * through the request's callback. It runs on the exclusive executor, and its base also receives
 * the initialization service. An access-denied failure returns the exception's own message with
 * the FileAccessDenied reason. Any other failure returns a generic message that names the path,
 * with GeneralError.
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
    internal class AppendFileRequestHandler : AsyncApiRequestHandlerBase<AppendFileRequest>
    {
        private readonly IFileSystemService _fileSystemService;
        
        public AppendFileRequestHandler(
          IExclusiveRequestExecutor requestExecutor, 
          IInitializationService initializationService, 
          IFileSystemService fileService
        ) : base(requestExecutor, initializationService)
        {
            _fileSystemService = fileService;
        }

        protected override Task HandleRequest(AppendFileRequest request, CancellationToken cancellationToken)
        {
            try
            {
                _fileSystemService.AppendFile(request.FilePath, request.Content);
                request.Callback(new(true));
            }
            catch(UnauthorizedAccessException e)
            {
                request.Callback(new(false, e.Message, FileSystemErrorReason.FileAccessDenied.ToString()));
            }
            catch (Exception)
            {
                request.Callback(new(false, "Failed appending file " + request.FilePath, FileSystemErrorReason.GeneralError.ToString()));
            }

            return Task.CompletedTask;
        }
    }
}
