/*
 * Implicit values start at 0, so UnknownError is 0 and is also the default value.
 */
namespace Dratavo.Domain.Projects.Files.DeltaDiff
{
    public enum DeltaDiffErrorReason
    {
        UnknownError,
        UnableToGetDiffFileMetadata,
        DiffFileNotFound,
        DiffFileDownloadFailed,
        DiffFileIntegrityCheckFailed,
        ApplyPatchFailed
    }
}
