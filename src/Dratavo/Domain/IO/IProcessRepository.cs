/*
 * Stores running processes by integer id.
 */
namespace Dratavo.Domain.IO
{
    public interface IProcessRepository
    {
        bool TryGet(int id, out IRunningProcess runningProcess);
        void Add(IRunningProcess runningProcess);
        bool Delete(int id);
    }
}
