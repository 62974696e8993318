/*
 * Fine-grained install task statuses, from queuing through download, unzip and cleanup, ending
 * with Completed, Canceled or Error; NewTask is the zero default.
 */
namespace Dratavo.Radium.InstallManagement
{
    public enum InstallTaskStatus
    {
        NewTask,
        Cancelling,
        Pending,
        Dequeue,
        ReadingIntallPackage,
        RunningIntallPackage,
        InstallingPrerequisites,
        DeterminingFile,
        GettingFile,
        CopyFiles,
        Downloading,
        Unzipping,
        DeleteTempZip,
        DeleteBeckupFolder,
        DeletingTempFolder,
        Completed,
        Canceled,
        Error
    }
}
