/*
 * A tracked process with an id and calls to register and unregister its events.
 */
namespace Dratavo.Domain.IO
{
    public interface IRunningProcess
    {
        int Id { get; }

        void RegisterEvents();
        void UnregisterEvents();
    }
}
