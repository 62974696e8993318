/*
 * Cancels a running operation that is identified only by its string operation id.
 */
namespace Dratavo.Domain.Operation
{
    public interface ICancellationService
    {
        void CancelOperation(string operationId);
    }
}
