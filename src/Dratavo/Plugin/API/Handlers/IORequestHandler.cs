/*
 * Base for handlers whose work runs through a concurrent request executor: Handle wraps the
 * subclass's HandleRequest in a delegate and passes that delegate to ExecuteAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Plugin.API.Requests;
using Dratavo.Plugin.Request;
using MediatR;

namespace Dratavo.Plugin.API.Handlers
{
    internal abstract class IORequestHandler<TRequest> : AsyncRequestHandler<TRequest>
        where TRequest : ApiRequestBase
    {
        private readonly IConcurrentRequestExecutor _requestExecutor;

        protected IORequestHandler(IConcurrentRequestExecutor requestExecutor)
        {
            _requestExecutor = requestExecutor;
        }

        protected override Task Handle(TRequest request, CancellationToken cancellationToken)
        {
            return _requestExecutor.ExecuteAsync(async () =>
            {
                try
                {
                    await HandleRequest(request, cancellationToken);
                }
                catch (Exception e)
                {
                    // Exceptions are caught inside the delegate, so ExecuteAsync does not see
                    // them; the executor's HandleError gets the exception, the request's callback
                    // and the request's runtime type name.
                    _requestExecutor.HandleError(e, request.Callback, request.GetType().Name);
                }
            });
        }

        protected abstract Task HandleRequest(TRequest request, CancellationToken cancellationToken);
    }
}
