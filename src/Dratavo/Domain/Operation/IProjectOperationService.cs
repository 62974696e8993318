/*
 * Saves one ProjectOperationItem asynchronously and returns an awaitable Task.
 */
using Dratavo.Domain.Projects.Operation;
using System.Threading.Tasks;

namespace Dratavo.Domain.Operation
{
    public interface IProjectOperationService
    {
        Task SaveOperationAsync(ProjectOperationItem operation);
    }
}
