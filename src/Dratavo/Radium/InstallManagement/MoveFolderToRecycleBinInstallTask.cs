/*
 * Removes a folder during an install by moving it to the recycle bin, with a hard delete as the
 * fallback. OnRunAsync returns at once if the folder is absent. Otherwise it runs the recycle-bin
 * move through Retry.Do, then checks the disk again and passes any folder that remains to
 * DeleteFolderAsync. Every path returns null.
 */
using Dratavo.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Utilities;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.Radium.InstallManagement
{
    public class MoveFolderToRecycleBinInstallTask : BaseInstallTask
    {
        private readonly DirectoryInfo _folder;

        /// <summary>
        /// The constructor is private, so instances are made only through Create.
        /// </summary>
        private MoveFolderToRecycleBinInstallTask(IInstallTask rootInstallTask, DirectoryInfo folder) : base(rootInstallTask, null, null)
        {
            _folder = folder;
        }

        public static MoveFolderToRecycleBinInstallTask Create(IInstallTask rootInstallTask, DirectoryInfo folder)
        {
            return new MoveFolderToRecycleBinInstallTask(rootInstallTask, folder);
        }

        protected override async Task<object> OnRunAsync()
        {
            if (!_folder.Exists)
            {
                return null;
            }

            try
            {
                // A false result from the move is thrown as IOException, so Retry.Do counts it as
                // a failed attempt. An AggregateException from Retry.Do is caught, so a failed
                // move goes on to the existence check instead of ending the task.
                Retry.Do(() =>
                {
                    if (!FileOperationAPIWrapper.MoveToRecycleBin(_folder.FullName))
                    {
                        throw new IOException("MoveToRecycleBin reported failure for '" + _folder.FullName + "'.");
                    }
                }, TimeSpan.FromSeconds(2), "MoveFolderToRecycleBinInstallTask.Run -> FileSystem.DeleteDirectory", 3);
            }
            catch (AggregateException)
            {
            }

            // Clears the cached Exists value so the check below sees the disk state after the
            // move.
            _folder.Refresh();
            if (!_folder.Exists)
            {
                return null;
            }

            Logger.Warn("Recycle bin left '" + _folder.FullName + "' in place; hard-deleting.");
            await DeleteFolderAsync(_folder.PatchForLongPathSupport());
            _folder.Refresh();

            return null;
        }
    }
}
