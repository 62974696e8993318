/*
 * Cancels a running operation by taking its context out of the operation repository and signalling
 * that context's cancellation token source.
 */
using Dratavo.Domain.Operation;

namespace Dratavo.Domain.Services.Operation
{
    internal class CancellationService : ICancellationService
    {
        private readonly IOperationRepository _operationRepository;

        public CancellationService(IOperationRepository operationRepository)
        {
            _operationRepository = operationRepository;
        }


        public void CancelOperation(string operationId)
        {
            // The token is cancelled only when TryRemove succeeds, and a null context is skipped
            // by the null-conditional call.
            if (_operationRepository.TryRemove(operationId, out var ctx)) ctx?.CancellationToken.Cancel();
        }
    }
}
