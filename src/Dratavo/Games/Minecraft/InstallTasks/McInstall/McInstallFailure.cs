/*
 * Turns any exception from a modpack install into a ReasonException that carries an error reason
 * and a user-facing message. Cancellation becomes a plain ReasonException with reason "Cancelled".
 * Any other exception is first normalized by ToInstallFailure into one of a few known types.
 * GetErrorReason and GetErrorMessage then read that failure and, for an
 * InstallTaskFailedException, its Result object.
 */
using Dratavo.Common.IO;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Games.Minecraft.Events;
using Dratavo.Games.Minecraft.Exceptions;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Utilities;
using System;

namespace Dratavo.Games.Minecraft.InstallTasks.McInstall
{
    public class McInstallFailure : ReasonException
    {
        /// <summary>
        /// When a failure's message equals this text, GetErrorMessage replaces it with the generic
        /// per-project message.
        /// </summary>
        const string kOverwriteErrorString = "One or more errors occurred.";
        public OperationErrorReason ErrorReason { get; }

        /// <summary>
        /// Private, so instances come only from ToReasonException; the reason's name also serves as
        /// the base reason string.
        /// </summary>
        McInstallFailure(Exception innerException, OperationErrorReason errorReason, string message)
            : base(innerException, errorReason.ToString(), message)
        {
            ErrorReason = errorReason;
        }

        public static ReasonException ToReasonException(Exception ex, int projectId)
        {
            if (ex is OperationCanceledException)
            {
                return new ReasonException(ex, "Cancelled", ex.Message);
            }

            var failure = ToInstallFailure(ex);
            // Only an InstallTaskFailedException supplies a Result; for every other type, result
            // is null.
            var result = (failure as InstallTaskFailedException)?.Result;

            return new McInstallFailure(ex, GetErrorReason(failure, result), GetErrorMessage(failure, result, projectId));
        }

        /// <summary>
        /// Known types pass through unchanged. Disk-full errors become
        /// NotEnoughSpaceOnDiskException, and permission errors become an
        /// InstallTaskFailedException carrying FileAccessDenied. Anything else becomes an
        /// InstallTaskFailedException that wraps GeneralFailure event args with the original
        /// message.
        /// </summary>
        static Exception ToInstallFailure(Exception ex)
        {
            if (ex is InstallTaskFailedException || ex is WebClientNetworkException || 
                ex is MinecraftForgeNetworkException || ex is NotEnoughSpaceOnDiskException || 
                ex is ModFileIntegrityCheckFailedException)
            {
                return ex;
            }

            if (global::Dratavo.Common.IO.Utility.IsExceptionIsDiskFull(ex))
            {
                return new NotEnoughSpaceOnDiskException(ex.Message, OperationErrorReason.NotEnoughSpaceOnTheDisk);
            }

            if (FileErrorHelper.IsPermissionRelated(ex))
            {
                return new InstallTaskFailedException(ex, OperationErrorReason.FileAccessDenied, ex.Message);
            }

            return new InstallTaskFailedException(ex, new ModpackInstallCompletedEventArgs(null, ModpackInstallCode.GeneralFailure, ex.Message));
        }

        /// <summary>
        /// An explicit OperationErrorReason result wins first; for example, FileAccessDenied set by
        /// ToInstallFailure. Then the failure types are checked, then a CannotFindChildAddon code,
        /// and General is the fallback.
        /// </summary>
        static OperationErrorReason GetErrorReason(Exception failure, object result)
        {
            if (result is OperationErrorReason e)
            {
                return e;
            }

            if (failure is NotEnoughSpaceOnDiskException)
            {
                return OperationErrorReason.NotEnoughSpaceOnTheDisk;
            }

            if (failure is ModFileIntegrityCheckFailedException)
            {
                return OperationErrorReason.ModFileIntegrityCheckFailed;
            }

            if (failure is WebClientNetworkException)
            {
                return OperationErrorReason.NetworkIssue;
            }

            if (result is ModpackInstallCompletedEventArgs mpe
                && mpe.ModpackInstallCode == ModpackInstallCode.CannotFindChildAddon)
            {
                return OperationErrorReason.MinecraftChildAddonNotFound;
            }

            return OperationErrorReason.General;
        }

        static string GetErrorMessage(Exception failure, object result, int projectId)
        {
            // For a wrapping InstallTaskFailedException, the inner exception's message is
            // preferred.
            var message = (failure is InstallTaskFailedException && failure.InnerException != null) ? failure.InnerException.Message : failure.Message;

            // Event-args results override both, even with a null message, which then falls through
            // to the generic text.
            if (result is ModpackInstallCompletedEventArgs mpe)
            {
                message = mpe.InstallFailureMessage;
            }

            // For example, projectId 42 with a null message returns "Failed to install modpack
            // 42".
            if (message != null && message != kOverwriteErrorString)
            {
                return message;
            }

            return $"Failed to install modpack {projectId}";
        }
    }
}
