/*
 * Gives install tasks a typed result. The sealed Run hands back whatever the subclass's DoRun
 * returns, boxed as object. The InstallFailed helpers log the failure text at Info level and
 * return, rather than throw, an InstallTaskFailedException that carries the partial typed result,
 * so the caller writes "throw InstallFailed(...)".
 */
using System;

using Dratavo.Logging;

namespace Dratavo.Radium.InstallManagement
{
    public abstract class BaseInstallTask<T> : BaseInstallTask
    {
        protected LogCategory Logger { get; }

        protected BaseInstallTask(IInstallTask parentTask, InstallTaskReportsStatusType? reportsStatus = null, LogCategory logCategory = null)
            : base(parentTask, reportsStatus)
        {
            // With no category supplied, a fresh LogCategory is used, so Logger is never null for
            // the helpers below.
            Logger = logCategory ?? new LogCategory();
        }

        public sealed override object Run()
        {
            return DoRun();
        }

        public abstract T DoRun();

        protected InstallTaskFailedException InstallFailed(string innerException, T result, string message = null)
        {
            Logger.Info(innerException);
            return new InstallTaskFailedException(innerException, result, message);
        }

        protected InstallTaskFailedException InstallFailed(Exception innerException, T result, string message = null)
        {
            // Only the exception's message is logged here; the full exception travels inside the
            // returned exception.
            Logger.Info(innerException.Message);
            return new InstallTaskFailedException(innerException, result, message);
        }
    }
}
