/*
 * Coarse install task lifecycle, moving from New through Running to Completed.
 */
namespace Dratavo.Radium.InstallManagement
{
    internal enum InstallTaskState
    {
        New,
        Running,
        Completed
    }
}
