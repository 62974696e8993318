/*
 * Zips a folder into an archive from JSON arguments and reports the outcome through the request's
 * callback. When the arguments carry an operation id, the zip is registered as an operation for
 * its duration, with progress published through the event bus and cancellation possible from
 * either the handler's token or the operation's own token. Without an id the zip runs with only
 * the handler's token and no progress reporting. Every exception becomes a failed callback, and a
 * full disk also carries a NotEnoughSpaceOnTheDisk reason.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Radium.InstallManagement;
using FenlaLia.Contract;
using FenlaLia.Contract.IO;
using Dratavo.Domain.IO;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Events;
using Dratavo.Domain.Events.Operation;
using Dratavo.Logging;
using Dratavo.Common.IO;
using Dratavo.Plugin.API.Requests.IO;
using Dratavo.Plugin.Request;

namespace Dratavo.Plugin.API.Handlers.IO
{
    internal class ZipFolderRequestHandler : IORequestHandler<ZipFolderRequest>
    {
        private readonly IFileArchiveService _fileArchiveService;
        private readonly IEventBusService _eventBusService;
        private readonly IOperationRepository _operationRepository;

        public ZipFolderRequestHandler(
            IConcurrentRequestExecutor requestExecutor,
            IFileArchiveService fileArchiveService,
            IEventBusService eventBusService,
            IOperationRepository operationRepository)
            : base(requestExecutor)
        {
            _fileArchiveService = fileArchiveService;
            _eventBusService = eventBusService;
            _operationRepository = operationRepository;
        }

        protected override Task HandleRequest(ZipFolderRequest request, CancellationToken cancellationToken)
        {
            try
            {
                ZipFolderArgs zipFolderArgs = ZipFolderArgs.FromJson(request.ZipFolderArgs);

                // Both paths are checked before anything is registered, so an empty source or
                // destination fails without touching the operation repository.
                if (string.IsNullOrEmpty(zipFolderArgs.SourceFolderPath))
                {
                    request.Callback(new CallbackResult(false, "No source folder path provided"));
                    return Task.CompletedTask;
                }
                else if (string.IsNullOrEmpty(zipFolderArgs.DestZipPath))
                {
                    request.Callback(new CallbackResult(false, "No destination zip path provided"));
                    return Task.CompletedTask;
                }

                // ZipFolder runs synchronously inside this call, so the returned task is already
                // complete by the time it is handed back.
                ZipFolder(zipFolderArgs, cancellationToken);

                request.Callback(new CallbackResult(true));
            }
            catch (OperationCanceledException)
            {
                // Cancellation from either token ends up here, before the general catch can take
                // it.
                request.Callback(new CallbackResult(false, "Export cancelled"));
            }
            catch (Exception ex) when (Utility.IsExceptionIsDiskFull(ex))
            {
                Logger.Error(ex, "Disk full creating export ZIP archive");
                // The reason is the enum's name, passed as a third value alongside the exception
                // message.
                request.Callback(new CallbackResult(false, ex.Message, FileSystemErrorReason.NotEnoughSpaceOnTheDisk.ToString()));
            }
            catch (Exception e)
            {
                request.Callback(new CallbackResult(false, e.Message));
            }

            return Task.CompletedTask;
        }

        private void ZipFolder(ZipFolderArgs args, CancellationToken handlerToken)
        {
            if (string.IsNullOrEmpty(args.OperationId))
            {
                _fileArchiveService.ZipFolder(args.SourceFolderPath, args.DestZipPath, cancellationToken: handlerToken);
                return;
            }

            // A new InstallToken per zip gives this operation its own cancellation source,
            // separate from the handler's token.
            var operationToken = new InstallToken();
            var operationProgress = new OperationProgress(_eventBusService, args.OperationId);
            var operationContext = new OperationContext(args.OperationId, operationToken, operationProgress, true, true);
            // The context is stored under OperationId for as long as the zip runs.
            _operationRepository.Add(args.OperationId, operationContext);

            // The linked source cancels when either the handler's token or the operation token is
            // cancelled, and it is disposed when this method exits.
            using var linkedTokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(handlerToken, operationToken.GetCancellationTokenObject());
            try
            {
                // Each progress value is written into the context, whose OperationProgress was
                // built with the event bus and the operation id.
                _fileArchiveService.ZipFolder(args.SourceFolderPath, args.DestZipPath,
                    progress => { operationContext.Progress = progress; },
                    linkedTokenSource.Token);
            }
            finally
            {
                // The entry is removed even when zipping throws or is cancelled, so no finished
                // zip stays registered; the removed value is discarded.
                _operationRepository.TryRemove(args.OperationId, out _);
            }
        }
    }
}
