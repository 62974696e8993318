/*
 * Extension helpers for add-on module folders, service client shutdown and file type ordering. The
 * module helpers build each path as the root path combined with the module's Foldername.
 * IsWorkingCopy asks whether that folder holds a repository folder, and Delete removes it either
 * in one recursive call or by a manual walk that spares ".repo" subfolders. CloseConnection closes
 * an opened communication object and falls back to Abort, and SortIndex maps file types to
 * ordering numbers.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Dratavo.AddOns;
using Dratavo.Common.Extensions;
using Dratavo.Logging;

namespace Dratavo.Extensions
{
    public static class AddOnModuleExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsWorkingCopy(this AddOnModule module, string rootPath)
        {
            // Any exception, such as a malformed root path or a null Foldername, is logged and
            // reported as not a working copy.
            try
            {
                var moduleDirectory = new DirectoryInfo(Path.Combine(rootPath, module.Foldername));
                return moduleDirectory.ContainsRepoFolder();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "IsWorkingCopy raised exception");
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Delete(this AddOnModule module, string rootAddonPath, bool quickDelete, bool ignoreContents)
        {
            string moduleDirPath = Path.Combine(rootAddonPath, module.Foldername);
            var moduleDir = new DirectoryInfo(moduleDirPath);
            if (!moduleDir.Exists)
            {
                return;
            }
            if (quickDelete)
            {
                // The quick path removes everything, ".repo" folders included, and lets any
                // exception reach the caller.
                moduleDir.Delete(true);
            }
            else
            {
                // The delegate is declared as null first so that the anonymous method can refer to
                // itself for the recursion.
                Action<DirectoryInfo> dele = null;
                dele = delegate (DirectoryInfo dInfo)
                {
                    foreach (var childDir in dInfo.GetDirectories())
                    {
                        // Subfolders whose names start with ".repo" are skipped whole, so their
                        // contents survive.
                        if (!childDir.Name.StartsWith(".repo"))
                        {
                            dele(childDir);
                        }
                    }

                    foreach (var childFile in dInfo.GetFiles())
                    {
                        // FileInfo.Delete throws on read-only files, so the flag is cleared before
                        // deleting.
                        if ((childFile.Attributes & FileAttributes.ReadOnly) != 0)
                        {
                            childFile.Attributes &= ~FileAttributes.ReadOnly;
                        }

                        childFile.Delete();
                    }

                    // A non-recursive directory delete fails when the folder is not empty, for
                    // example when a ".repo" child was kept. The error is swallowed, so the parent
                    // folders stay in place while their other contents are removed.
                    try
                    {
                        dInfo.Delete();
                    }
                    catch {}
                };
                dele(moduleDir);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteSavedVariables(this AddOnModule module, Game game, string rootGamePath)
        {
            game.DeleteSavedVariables(rootGamePath, module.Foldername);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ExistsOnDisk(this AddOnModule module, string rootAddonPath)
        {
            string moduleDirPath = Path.Combine(rootAddonPath, module.Foldername);
            return System.IO.Directory.Exists(moduleDirPath);
        }
    }

    public static class CServiceExtension
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CloseConnection(this ICommunicationObject myServiceClient)
        {
            // Only an Opened object is closed; for any other state, Faulted included, the method
            // returns without acting.
            if (myServiceClient.State != CommunicationState.Opened)
            {
                return;
            }

            try
            {
                // Close is the graceful shutdown. Communication and timeout errors are swallowed,
                // while other exception types still propagate after the finally block.
                myServiceClient.Close();
            }
            catch (CommunicationException)
            {
            }
            catch (TimeoutException)
            {
            }
            finally
            {
                // When Close did not move the object into Closing or Closed, for instance because
                // it threw, Abort tears it down at once.
                if (myServiceClient.State != CommunicationState.Closing && myServiceClient.State != CommunicationState.Closed)
                {
                    myServiceClient.Abort();
                }
            }
        }
    }

    public static class FileTypeExtension
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int SortIndex(this FileType fileType)
        {
            // Release ranks highest (3) and Alpha lowest (1); any other value gets 0 and so ranks
            // below Alpha.
            switch (fileType)
            {
                case FileType.Alpha:
                    return 1;
                case FileType.Beta:
                    return 2;
                case FileType.Release:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
