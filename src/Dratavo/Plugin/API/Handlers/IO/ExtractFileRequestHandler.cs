/*
 * Extracts an archive described by a JSON argument string to a destination, skipping the exclude
 * patterns, and can return the extracted file paths. The private ExtractFile helper chooses the
 * cancellation source. Without an operation id it uses the handler token alone. With one, it links
 * the handler token to a fresh InstallToken whose context stays registered in the operation
 * repository during extraction.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Common.IO;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Logging;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class ExtractFileRequestHandler : IORequestHandler<ExtractFileRequest>
    {
        private readonly IFileArchiveService _fileExtractionService;
        private readonly IOperationRepository _operationRepository;

        public ExtractFileRequestHandler(
            IFileArchiveService fileExtractionService,
            IOperationRepository operationRepository,
            IConcurrentRequestExecutor requestExecutor
        ) : base(requestExecutor)
        {
            _fileExtractionService = fileExtractionService;
            _operationRepository = operationRepository;
        }

        protected override Task HandleRequest(ExtractFileRequest request, CancellationToken cancellationToken)
        {
            var args = ExtractFileArgs.FromJson(request.ExtractFileArgs);
            string[] zipFilePaths;

            // Only cancellation and disk-full exceptions are caught; any other exception leaves
            // HandleRequest with no callback sent.
            try
            {
                zipFilePaths = ExtractFile(args, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation from either linked source lands here and is reported as a failure,
                // unlike downloads.
                request.Callback(new(false, "Extraction cancelled"));
                return Task.CompletedTask;
            }
            catch (Exception ex) when (ex.IsExceptionIsDiskFull())
            {
                Logger.Error(ex, "Disk full extracting file: " + args.FilePath + " to " + args.Destination);
                request.Callback(new(false, "Failed to extract file: " + args.FilePath + " to " + args.Destination, FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString()));
                return Task.CompletedTask;
            }

            // The paths are sent only when ReturnFilesPaths is set; otherwise data is null, even
            // though extraction produced them.
            request.Callback(new CallbackResult<object>(true)
            {
                data = args.ReturnFilesPaths ? zipFilePaths : null
            });

            return Task.CompletedTask;
        }

        private string[] ExtractFile(ExtractFileArgs args, CancellationToken handlerToken)
        {
            // Without an operation id nothing is registered, and only the handler's token can
            // cancel.
            if (string.IsNullOrEmpty(args.OperationId))
                return _fileExtractionService.ExtractFile(args.FilePath, args.Destination, args.ExcludePatterns, handlerToken).ToArray();

            var token = new InstallToken();
            _operationRepository.Add(args.OperationId, new OperationContext(args.OperationId, token, new NullOperationProgress(), false, false));
            // The linked source cancels when either the handler token or the registered
            // InstallToken's token is cancelled; it is disposed when the method returns.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(handlerToken, token.GetCancellationTokenObject());

            try
            {
                // ToArray enumerates the result inside the try, before the finally removes the
                // registration.
                return _fileExtractionService.ExtractFile(args.FilePath, args.Destination, args.ExcludePatterns, linkedCts.Token).ToArray();
            }
            finally
            {
                _operationRepository.TryRemove(args.OperationId, out _);
            }
        }
    }
}
