/*
 * Handler signature for install task completion; it takes only the event args, with no sender.
 */
namespace Dratavo.Radium.InstallManagement
{
    public delegate void InstallTaskCompletedEventHandler(InstallTaskCompletedEventArgs args);
}
