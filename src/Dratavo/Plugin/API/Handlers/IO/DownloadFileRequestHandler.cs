/*
 * Downloads a file described by a JSON argument string to a destination path, publishing progress
 * through the event bus. When the arguments carry an operation id, the download's OperationContext
 * is registered in the operation repository while the transfer runs. The finally block removes
 * that registration whatever the outcome. Optional headers are converted to a WebHeaderCollection
 * before the download service is called. Exceptions inside the try are mapped to callback results
 * by their type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Common.IO;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class DownloadFileRequestHandler : IORequestHandler<DownloadFileRequest>
    {
        private readonly IFileDownloadService _fileDownloadService;
        private readonly IEventBusService _eventBusService;
        private readonly IOperationRepository _operationRepository;
        private readonly ILogger _logger;

        private static System.Net.WebHeaderCollection ToHeaderCollection(Dictionary<string, string> headers)
        {
            if (headers == null)
                return null;

            var collection = new System.Net.WebHeaderCollection();
            foreach (var header in headers)
                collection.Add(header.Key, header.Value);
            return collection;
        }

        public DownloadFileRequestHandler(
          IFileDownloadService fileDownloadService,
          IEventBusService eventBusService,
          IOperationRepository operationRepository,
          ILogger logger,
          IConcurrentRequestExecutor requestExecutor
        ) : base(requestExecutor)
        {
            _fileDownloadService = fileDownloadService;
            _eventBusService = eventBusService;
            _operationRepository = operationRepository;
            _logger = logger;
        }

        protected override async Task HandleRequest(DownloadFileRequest request, CancellationToken cancellationToken)
        {
            var downloadFileArgs = DownloadFileArgs.FromJson(request.DownloadFileArgs);
            // FromJson and new Uri run before the try, so a malformed URL throws with no callback
            // sent and nothing registered yet.
            var downloadUrl = new Uri(downloadFileArgs.Url);
            var progress = new OperationProgress(_eventBusService, downloadFileArgs.OperationId);
            // Each download gets a fresh InstallToken, so the operation registered below holds a
            // token of its own.
            var context = new OperationContext(downloadFileArgs.OperationId, new InstallToken(), progress, true, true);
            // Registration is skipped when there is no operation id, but the context is still
            // passed to the download service.
            if (downloadFileArgs.OperationId != null)
            {
                _operationRepository.Add(downloadFileArgs.OperationId, context);
            }

            try
            {
                await _fileDownloadService.DownloadAsync(
                  downloadUrl,
                  downloadFileArgs.Destination,
                  context,
                  ToHeaderCollection(downloadFileArgs.Headers));

                request.Callback(new(true));
            }
            catch (OperationCanceledException)
            {
                // A cancelled download is logged and reported with success true, so the caller
                // sees no error for it.
                _logger.Info("File download cancelled: " + downloadFileArgs.Destination);
                request.Callback(new(true));
            }
            catch (Exception ex) when (ex.IsExceptionIsDiskFull())
            {
                // This catch comes before the access-denied and general catches. The result starts
                // from the success constructor, and the initializer then sets success to false
                // with the disk-full reason.
                _logger.Error(ex, "Disk full downloading file: {Destination}", downloadFileArgs.Destination);
                request.Callback(new(true) { success = false, error = "Failed downloading file: " + downloadFileArgs.Destination, errorReason = FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString() });
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Error(ex, "File download failed: {Destination}", downloadFileArgs.Destination);
                request.Callback(new(false, "Failed downloading file: " + downloadFileArgs.Destination, FileSystemErrorReason.FileAccessDenied.ToString()));
            }
            catch (Exception)
            {
                request.Callback(new(false, "Failed downloading file: " + downloadFileArgs.Destination, FileSystemErrorReason.GeneralError.ToString()));
            }
            finally
            {
                // This runs after every catch, so a registered operation is removed on success,
                // cancellation and failure alike.
                _operationRepository.TryRemove(downloadFileArgs.OperationId, out _);
            }
        }
    }
}
