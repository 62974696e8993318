/*
 * Creates a symbolic link at a destination path that points to an existing source file or
 * directory. The single Create method checks that the source exists, returns quietly if the
 * destination already exists, and makes any missing parent directory. It then asks the injected
 * platform resolver whether it runs on Windows. On Windows it runs cmd.exe with mklink and turns a
 * nonzero exit code into an IOException carrying standard error; on any other platform it throws
 * NotSupportedException.
 */
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using System;
using System.Diagnostics;
using System.IO;

namespace Dratavo.TechService.IO
{
    public class SymbolicLinkService : ISymbolicLinkService
    {
        /// <summary>
        /// Consulted only after the existence checks and parent directory creation, so a parent
        /// directory may be made even when the platform then rejects the link.
        /// </summary>
        private readonly IPlatformResolver _platformResolver;

        public SymbolicLinkService(IPlatformResolver platformResolver)
        {
            _platformResolver = platformResolver;
        }

        /// <summary>
        /// isFile chooses between the file and directory checks and decides whether mklink gets the
        /// /D switch; it defaults to a file link.
        /// </summary>
        public void Create(string source, string destination, bool isFile = true)
        {
            // Check if source exists
            if (isFile)
            {
                if (!File.Exists(source))
                {
                    throw new FileNotFoundException($"The source file '{source}' does not exist.", source);
                }

                // An existing destination ends the call without error, even if it is not a link to
                // source.
                if (File.Exists(destination))
                {
                    // If destination already exists, don't overwrite
                    return;
                }
            }
            else
            {
                if (!Directory.Exists(source))
                {
                    throw new DirectoryNotFoundException($"The source directory '{source}' does not exist.");
                }

                if (Directory.Exists(destination))
                {
                    // If destination already exists, don't overwrite
                    return;
                }
            }

            // Ensure the directory of the destination exists
            var destinationDirectory = Path.GetDirectoryName(destination);
            if (!string.IsNullOrEmpty(destinationDirectory) &&
                !Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            // Create the symbolic link based on the platform
            if (_platformResolver.IsWindows())
            {
                // Quotes would let a path break out of the quoted command arguments
                if ((source != null && source.IndexOf('"') >= 0) ||
                    (destination != null && destination.IndexOf('"') >= 0))
                {
                    throw new ArgumentException("Paths must not contain quote characters.");
                }

                // Use mklink command via cmd.exe
                // /D for directory, none for file
                string linkType = isFile ? "" : "/D ";
                // For a directory link from source C:\a to destination C:\b, the arguments read /c
                // mklink /D "C:\b" "C:\a", with the link path first.
                string arguments = $"/c mklink {linkType}\"{destination}\" \"{source}\"";

                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (Process process = Process.Start(processInfo))
                {
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        string error = process.StandardError.ReadToEnd();
                        throw new IOException($"Unable to create symbolic link on Windows. Error: {error}");
                    }
                }
            }
            else
            {
                throw new NotSupportedException("Symbolic link creation is not supported on this platform.");
            }
        }
    }
}
