/*
 * Uploads a file to a URL with optional custom headers and reports progress as an operation. The
 * JSON arguments are parsed, the headers are deserialized into a string dictionary, and an
 * operation context is built around an OperationProgress bound to the event bus. When an operation
 * id is given, that context stays registered in the operation repository for the length of the
 * upload and is removed afterwards. Upload failures are answered with a failure callback, not
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.Radium.InstallManagement;
using Newtonsoft.Json;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class UploadFileRequestHandler : IORequestHandler<UploadFileRequest>
    {
        private readonly IFileUploadService _fileUploadService;
        private readonly IEventBusService _eventBusService;
        private readonly IOperationRepository _operationRepository;

        public UploadFileRequestHandler(IFileUploadService fileUploadService, IEventBusService eventBusService, IOperationRepository operationRepository, IConcurrentRequestExecutor requestExecutor)
            : base(requestExecutor)
        {
            _fileUploadService = fileUploadService;
            _eventBusService = eventBusService;
            _operationRepository = operationRepository;
        }

        protected override async Task HandleRequest(UploadFileRequest request, CancellationToken cancellationToken)
        {
            var uploadFileArgs = UploadFileArgs.FromJson(request.UploadFileArgs);
            // A malformed Url throws here, before any callback is sent or any operation is
            // registered.
            var url = new Uri(uploadFileArgs.Url);

            // Starts empty, so a request without CustomHeaders uploads with no extra headers.
            Dictionary<string, string> customHeaders = new Dictionary<string, string>();
            if (uploadFileArgs.CustomHeaders != null)
            {
                try
                {
                    // The headers object is turned back into JSON text through ToString and read
                    // as a flat string-to-string map. Any other shape lands in the catch below.
                    customHeaders = JsonConvert.DeserializeObject<Dictionary<string, string>>(uploadFileArgs.CustomHeaders.ToString());
                }
                catch (Exception)
                {
                    request.Callback(new CallbackResult(false, $"Failed Deserialize CustomHeaders Object: {uploadFileArgs.CustomHeaders}",
                                                        FileSystemErrorReason.GeneralError.ToString()));
                    // This return happens before the operation is registered, so there is nothing
                    // to remove from the repository.
                    return;
                }
            }

            var operationProgress = new OperationProgress(_eventBusService, uploadFileArgs.OperationId);
            var operationContext = new OperationContext(uploadFileArgs.OperationId, new InstallToken(), operationProgress, true, true);
            // The context is built even without an id, but it is only registered when one is
            // given. The finally block repeats this check so removal matches registration.
            if (uploadFileArgs.OperationId != null)
            {
                _operationRepository.Add(uploadFileArgs.OperationId, operationContext);
            }

            try
            {
                await _fileUploadService.Upload(url, uploadFileArgs.FilePath, operationContext, customHeaders);
                request.Callback(new CallbackResult(true));
            }
            catch (Exception)
            {
                request.Callback(new CallbackResult(false, "Failed uploading file: " + uploadFileArgs.FilePath, FileSystemErrorReason.GeneralError.ToString()));
            }
            finally
            {
                if (uploadFileArgs.OperationId != null)
                {
                    _operationRepository.TryRemove(uploadFileArgs.OperationId, out _);
                }
            }
        }
    }
}
