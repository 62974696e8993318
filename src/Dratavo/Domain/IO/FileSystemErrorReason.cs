/*
 * Why a file-system operation failed, with GeneralError as 0.
 */
namespace Dratavo.Domain.IO
{
    public enum FileSystemErrorReason
    {
        GeneralError = 0,
        FileAccessDenied,
        NotEnoughSpaceOnTheDisk
    }
}
