/*
 * Sends a file or folder to the recycle bin and reports success as a bool. A null, empty or
 * missing path returns false before any move is tried. On Windows NT it fills a shell
 * file-operation struct and calls SHFileOperation with undo allowed and prompts suppressed.
 * Elsewhere it writes a .trashinfo record and moves the path into the trash's files folder under a
 * name not already taken.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// Moves files and folders to the desktop's recycle bin: the shell's on Windows, the
    /// freedesktop.org trash (XDG_DATA_HOME/Trash) elsewhere.
    /// </summary>
    public class FileOperationAPIWrapper
    {
        /// <summary>
        /// Sequential Unicode layout makes the struct's fields line up with the shell's native
        /// structure in declared order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        private const uint FO_DELETE = 0x0003;
        private const ushort FOF_SILENT = 0x0004;
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        /// <summary>
        /// FOF_ALLOWUNDO is the flag that makes FO_DELETE go to the recycle bin instead of deleting
        /// permanently.
        /// </summary>
        private const ushort FOF_ALLOWUNDO = 0x0040;
        private const ushort FOF_NOERRORUI = 0x0400;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT fileOp);

        /// <summary>
        /// True when the path was moved to the recycle bin; false when it is missing or the move
        /// failed.
        /// </summary>
        public static bool MoveToRecycleBin(string path)
        {
            if (string.IsNullOrEmpty(path) || (!File.Exists(path) && !Directory.Exists(path)))
            {
                return false;
            }

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // pFrom is read as a list of strings ending in an empty one, so the path needs
                // extra null terminators after it.
                var fileOp = new SHFILEOPSTRUCT
                {
                    wFunc = FO_DELETE,
                    pFrom = path + '\0' + '\0',
                    fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_NOERRORUI | FOF_SILENT
                };
                // A zero return is not enough on its own, because the operation can be aborted
                // while still returning zero.
                return SHFileOperation(ref fileOp) == 0 && !fileOp.fAnyOperationsAborted;
            }

            return MoveToFreedesktopTrash(path);
        }

        private static bool MoveToFreedesktopTrash(string path)
        {
            try
            {
                string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                if (string.IsNullOrEmpty(dataHome))
                {
                    // With XDG_DATA_HOME unset, the standard default of ~/.local/share is used.
                    dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".local", "share");
                }

                string trashFiles = Path.Combine(dataHome, "Trash", "files");
                string trashInfo = Path.Combine(dataHome, "Trash", "info");
                Directory.CreateDirectory(trashFiles);
                Directory.CreateDirectory(trashInfo);

                // Trimming a trailing separator keeps GetFileName from returning empty, so
                // "/home/u/mods/" yields "mods".
                string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
                string name = Path.GetFileName(fullPath);
                string target = name;
                // A taken name gets a counter suffix: if "mods" exists in files or has an info
                // record, "mods.1", then "mods.2", is tried.
                for (int i = 1; File.Exists(Path.Combine(trashFiles, target)) || Directory.Exists(Path.Combine(trashFiles, target)) || File.Exists(Path.Combine(trashInfo, target + ".trashinfo")); i++)
                {
                    target = name + "." + i;
                }

                File.WriteAllText(Path.Combine(trashInfo, target + ".trashinfo"),
                    "[Trash Info]\nPath=" + Uri.EscapeUriString(fullPath) + "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\n");
                if (Directory.Exists(fullPath))
                {
                    Directory.Move(fullPath, Path.Combine(trashFiles, target));
                }
                else
                {
                    File.Move(fullPath, Path.Combine(trashFiles, target));
                }
                return true;
            }
            catch (IOException)
            {
                // Only IO and access errors become false; other exception types reach the caller.
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
