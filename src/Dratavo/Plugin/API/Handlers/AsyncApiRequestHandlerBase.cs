/*
 * Base for MediatR handlers of API requests that carry a callback. Handle logs the request's type
 * name under a fresh correlation ID, runs the work through the injected request executor, and logs
 * again once that call completes. Inside the executed delegate, initialization is verified only
 * when the subclass asked for it, and then the subclass's HandleRequest runs. Any exception is
 * caught and passed to the executor's HandleError along with the request's callback and type name.
 */
using Dratavo.Plugin.API.Requests;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Plugin.API.Handlers
{
    internal abstract class AsyncApiRequestHandlerBase<TRequest> : AsyncRequestHandler<TRequest> where TRequest : ApiRequestBase
    {
        protected bool VerifyAPIInitialization { get; }
        private readonly IRequestExecutor _requestExecutor;
        private readonly App.Services.IInitializationService _initializationService;

        public AsyncApiRequestHandlerBase(IRequestExecutor requestExecutor
            , App.Services.IInitializationService initializationService
            , bool verifyAPIInitialization = false)
        {
            _requestExecutor = requestExecutor;
            _initializationService = initializationService;
            VerifyAPIInitialization = verifyAPIInitialization;
        }

        protected override async Task Handle(TRequest request, CancellationToken cancellationToken)
        {
            // A new GUID on each call ties together the start and end log lines of one request.
            string correlationId = Guid.NewGuid().ToString();
            Logging.Logger.Debug($"Handling request {request.GetType().Name} - Correlation ID: {correlationId}");

            await _requestExecutor.ExecuteAsync(async () =>
            {
                try
                {
                    if (VerifyAPIInitialization)
                    {
                        await _initializationService.VerifyInitialization();
                    }
                    await HandleRequest(request, cancellationToken);
                }
                catch (Exception exception)
                {
                    _requestExecutor.HandleError(exception, request.Callback, request.GetType().Name);
                }
            });

            Logging.Logger.Debug($"Handled request {request.GetType().Name} - Correlation ID: {correlationId}");
        }

        protected abstract Task HandleRequest(TRequest request, CancellationToken cancellationToken);
    }
}
