/*
 * Uploads a local file to a URL with a timeout by running the upload service's synchronous Put on
 * the thread pool. Any failure is wrapped in a ReasonException with the GeneralError reason and
 * the original exception attached. A success callback is sent once Put returns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Domain.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.Radium.Utilities;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class PutFileRequestHandler : IORequestHandler<PutFileRequest>
    {
        private readonly IFileUploadService _fileUploadService;

        public PutFileRequestHandler(IFileUploadService fileUploadService, IConcurrentRequestExecutor requestExecutor) : base(requestExecutor)
        {
            _fileUploadService = fileUploadService;
        }

        protected override async Task HandleRequest(PutFileRequest request, CancellationToken cancellationToken)
        {
            var args = PutFileArgs.FromJson(request.PutFileArgs);

            try
            {
                // The Uri is built inside the lambda, so a malformed Url is also caught below and
                // reported as GeneralError.
                await Task.Run(() => { _fileUploadService.Put(new Uri(args.Url), args.FilePath, args.TimeoutMs); });
            }
            catch (Exception e)
            {
                throw new ReasonException(e, FileSystemErrorReason.GeneralError.ToString(), e.Message);
            }

            request.Callback(new CallbackResult(true));
        }
    }
}
