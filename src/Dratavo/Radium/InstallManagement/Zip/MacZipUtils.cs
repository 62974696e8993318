/*
 * Performs zip operations by launching the command-line zip and unzip programs as child processes.
 * Each public method checks its arguments, builds an argument list and passes it through
 * RunZipCommand or RunUnzipCommand to RunCommand. RunCommand starts the process, collects stderr,
 * waits up to one minute and returns a ProcessOutput. ThrowIfFailed then judges that result:
 * success needs no timeout, an exit code of zero and blank stderr. Otherwise it builds a message
 * from GetFailureReason and GetDescription, logs it and throws ZipUtilsException. No state is kept
 * between calls beyond the static logger and timeout.
 */
namespace Dratavo.Radium.InstallManagement.Zip
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Text;

  using Dratavo.Logging;

  public class MacZipUtils : IZipUtils
  {
    /// <summary>
    /// Selects the verb in failure messages and which exit-code table GetDescription consults,
    /// since zip and unzip use the same numbers for different errors (2 is an unexpected end for
    /// zip but a generic format error for unzip).
    /// </summary>
    private enum ZipType
    {
      Zip,
      Unzip
    }

    private static readonly LogCategory Logger = new LogCategory("Zip Utils");

    /// <summary>
    /// Timeout in milliseconds passed to every command here: one minute is 60000.
    /// </summary>
    private static readonly int OneMinuteTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

    public void ExtractZip(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler = null)
    {
      if (zip == null)
      {
        throw new ArgumentNullException("zip");
      }

      // Refresh reloads the cached file information so Exists reflects the file as it is now, not
      // when the FileInfo was created.
      zip.Refresh();
      if (!zip.Exists)
      {
        throw new ArgumentException("zip '" + zip.FullName + "' did not exist");
      }

      if (destination == null)
      {
        throw new ArgumentNullException("destination");
      }

      ZipUtils.EnsureExists(destination);
      // unzip runs with no working directory; -o overwrites existing files without prompting and
      // -d names the extraction folder.
      var output = RunUnzipCommand(null, OneMinuteTimeout, "-o", zip.FullName, "-d", destination.FullName);
      ThrowIfFailed(string.Format("Failed extracting zip file '{0}' to '{1}'", zip.FullName, destination.FullName), output, ZipType.Unzip);
    }

    public void DeleteEntries(FileInfo zip, string prefix)
    {
      if (zip == null)
      {
        throw new ArgumentNullException("zip");
      }

      if (!zip.Exists)
      {
        throw new ArgumentException("zip '" + zip.FullName + "' did not exist", "zip");
      }

      if (string.IsNullOrWhiteSpace(prefix))
      {
        throw new ArgumentNullException("prefix");
      }

      while (ZipUtils.IsLastCharIn(prefix, new[] { '/', '\\', '*' }))
      {
        prefix = prefix.Substring(0, prefix.Length - 1);
      }

      // Targets the entries under that folder: "plugins" becomes "plugins/*". No shell is
      // involved, so zip itself expands the wildcard.
      prefix += "/*";
      // zip's -d option deletes the matching entries from the archive in place.
      var output = RunZipCommand(null, OneMinuteTimeout, zip.FullName, "-d", prefix);
      ThrowIfFailed(string.Format("Failed deleting entries from zip file '{0}' with prefix '{1}'", zip.FullName, prefix), output, ZipType.Zip);
    }

    public void Zip(DirectoryInfo source, FileInfo destination, ZipUtils.ZipAddProgressHandler addProgressHandler = null, ZipUtils.ZipSaveProgressHandler saveProgressHandler = null, ZipUtils.ZipErrorHandler errorHandler = null)
    {
      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      if (!source.Exists)
      {
        throw new ArgumentException("source '" + source.FullName + "' did not exist");
      }

      if (destination == null)
      {
        throw new ArgumentNullException("destination");
      }

      if (destination.Directory == null)
      {
        throw new ArgumentException("destination '" + destination.FullName + "' was invalid.  Failed to resolve directory.");
      }

      ZipUtils.EnsureExists(destination.Directory);
      // Running zip -r with "." from inside source makes the stored entry names relative to
      // source, so the folder's own name is not part of them.
      var output = RunZipCommand(source, OneMinuteTimeout, "-r", destination.FullName, ".");
      ThrowIfFailed(string.Format("Failed zipping folder '{0}' and saving in '{1}'", source.FullName, destination.FullName), output, ZipType.Zip);
    }

    public void Inject(FileInfo zip, DirectoryInfo dirToInject)
    {
      if (zip == null)
      {
        throw new ArgumentNullException("zip");
      }

      if (!zip.Exists)
      {
        throw new ArgumentException("zip '" + zip.FullName + "' did not exist", "zip");
      }

      if (dirToInject == null)
      {
        throw new ArgumentNullException("dirToInject");
      }

      if (!dirToInject.Exists)
      {
        throw new ArgumentException("dirToInject '" + dirToInject.FullName + "' did not exist", "dirToInject");
      }

      // Same command as Zip, but aimed at an existing archive: zip adds the files from dirToInject
      // and replaces entries that have the same relative names.
      var output = RunZipCommand(dirToInject, OneMinuteTimeout, "-r", zip.FullName, ".");
      ThrowIfFailed(string.Format("Failed injecting zip file '{0}' with '{1}'", zip.FullName, dirToInject.FullName), output, ZipType.Zip);
    }

    private static ProcessOutput RunUnzipCommand(DirectoryInfo workingDirectory, int timeout, params string[] args)
    {
      return RunCommand("unzip", workingDirectory, timeout, args);
    }

    private static ProcessOutput RunZipCommand(DirectoryInfo workingDirectory, int timeout, params string[] args)
    {
      return RunCommand("zip", workingDirectory, timeout, args);
    }

    /// <summary>
    /// Starts exeFileName with the given arguments, optionally in workingDirectory (created if
    /// missing), and reports whether it timed out, its exit code and all it wrote to stderr; stdout
    /// is not redirected. A timeout of zero or less waits without limit.
    /// </summary>
    private static ProcessOutput RunCommand(string exeFileName, DirectoryInfo workingDirectory, int timeout, params string[] args)
    {
      if (string.IsNullOrWhiteSpace(exeFileName))
      {
        throw new ArgumentNullException("exeFileName");
      }

      // Null arguments are dropped; an argument containing a space or double quote is wrapped in
      // quotes with inner quotes backslash-escaped, so /tmp/my dir/a.zip reaches the program as
      // one argument, "/tmp/my dir/a.zip".
      args = (args ?? new string[0])
        .Where(arg => arg != null)
        .Select(arg => arg.Contains(" ") || arg.Contains("\"") ? "\"" + arg.Replace("\"", "\\\"") + "\"" : arg)
        .ToArray();

      if (workingDirectory != null)
      {
        ZipUtils.EnsureExists(workingDirectory);
      }

      var startInfo = new ProcessStartInfo
      {
        FileName = exeFileName,
        Arguments = args != null ? string.Join(" ", args) : null,
        WorkingDirectory = workingDirectory != null ? workingDirectory.FullName : null,
        CreateNoWindow = true,
        UseShellExecute = false,
        RedirectStandardError = true
      };

      var stdErrBuilder = new StringBuilder();
      var process = new Process { StartInfo = startInfo };
      // Lines arrive on thread-pool threads, so appends are locked on the builder; a null Data
      // marks the end of the stream and is skipped.
      process.ErrorDataReceived += (sender, e) =>
      {
        if (e.Data != null)
        {
          lock (stdErrBuilder)
          {
            stdErrBuilder.AppendLine(e.Data);
          }
        }
      };
      process.Start();

      string stdErr;
      // stderr is read asynchronously while waiting, so the child cannot block on a full stderr pipe.
      process.BeginErrorReadLine();

      var didTimeout = false;
      if (timeout > 0)
      {
        // WaitForExit(timeout) returns false when the process is still running after timeout
        // milliseconds.
        didTimeout = !process.WaitForExit(timeout);
        if (!didTimeout)
        {
          // Lets the asynchronous stderr reads finish.
          process.WaitForExit();
        }
      }
      else
      {
        process.WaitForExit();
      }

      if (didTimeout)
      {
        // A timed-out process is killed; its stderr and exit code are still collected, and
        // didTimeout makes the result a failure.
        process.Kill();
      }

      // Reading under the same lock keeps a late handler call from appending while the text is
      // copied.
      lock (stdErrBuilder)
      {
        stdErr = stdErrBuilder.ToString();
      }

      // The exit code is kept as nullable; a null is later reported as NULL EXIT CODE.
      var exitCode = ZipUtils.SafeExitCode(process);
      process.Close();

      return new ProcessOutput(didTimeout, exitCode, stdErr);
    }

    /// <summary>
    /// Returns when the output counts as success; otherwise logs the message with the caller's
    /// description and the output, then throws ZipUtilsException carrying only the message. For
    /// example, unzip ending with exit code 9 and no stderr gives "Failed to unzip [NON ZERO EXIT
    /// CODE (9)]. The specified zipfiles were not found." followed by line breaks.
    /// </summary>
    private static void ThrowIfFailed(string description, ProcessOutput output, ZipType zipType)
    {
      if (output.Success)
      {
        return;
      }

      var message = string.Format("Failed to {0} [{1}]. {2}", zipType == ZipType.Zip ? "zip" : "unzip", GetFailureReason(output), GetDescription(output, zipType));
      Logger.Error(message + "\r\n" + description, output);
      throw new ZipUtilsException(message);
    }

    /// <summary>
    /// Names the first failing condition, checked in the same order as Success: timeout, missing
    /// exit code, nonzero exit code, then stderr text. A zero exit code with warnings on stderr
    /// thus yields STD ERR OUTPUT.
    /// </summary>
    private static string GetFailureReason(ProcessOutput output)
    {
      if (output.Success)
      {
        return "SUCCESS";
      }

      if (output.DidTimeout)
      {
        return "TIMEOUT";
      }

      if (!output.ExitCode.HasValue)
      {
        return "NULL EXIT CODE";
      }

      if (output.ExitCode.Value != 0)
      {
        return "NON ZERO EXIT CODE (" + output.ExitCode.Value + ")";
      }

      if (!string.IsNullOrWhiteSpace(output.StdErr))
      {
        return "STD ERR OUTPUT";
      }

      return "UNKNOWN ERROR";
    }

    /// <summary>
    /// Builds the detail text: the exit-code explanation plus a blank line when the code is
    /// nonzero, then the stderr text when it is not blank. A timeout with exit code zero and no
    /// stderr gives an empty string.
    /// </summary>
    private static string GetDescription(ProcessOutput output, ZipType zipType)
    {
      if (output.Success)
      {
        return "";
      }

      var builder = new StringBuilder();
      if (output.ExitCode.HasValue && output.ExitCode.Value != 0)
      {
        builder.AppendLine(zipType == ZipType.Zip ? GetZipExitCodeDescription(output.ExitCode.Value) : GetUnzipExitCodeDescription(output.ExitCode.Value));
        builder.AppendLine();
      }

      if (!string.IsNullOrWhiteSpace(output.StdErr))
      {
        builder.AppendLine(output.StdErr);
      }

      return builder.ToString();
    }

    /// <summary>
    /// Maps a zip exit code to its explanation; codes without a case, such as 1 and 17, give
    /// "Unknown".
    /// </summary>
    private static string GetZipExitCodeDescription(int exitCode)
    {
      switch (exitCode)
      {
        case 0:
          return "Normal; no errors or warnings detected.";
        case 2:
          return "Unexpected end of zip file.";
        case 3:
          return "A generic error in the zipfile format was detected.  Processing may have completed successfully anyway; some broken zipfiles created by other archivers have simple workarounds.";
        case 4:
          return "Zip was unable to allocate memory for one or more buffers during program initialization.";
        case 5:
          return "A severe error in the zipfile format was detected.  Processing probably failed immediately.";
        case 6:
          return "Entry too large to be processed (such as input files larger than 2 GB  when  not  using Zip64 or trying to read an existing archive that is too large) or entry too large to be split with zipsplit";
        case 7:
          return "Invalid comment format";
        case 8:
          return "Zip -T failed or out of memory";
        case 9:
          return "The user aborted zip prematurely with control-C (or similar)";
        case 10:
          return "Zip encountered an error while using a temp file";
        case 11:
          return "Read or seek error";
        case 12:
          return "Zip has nothing to do";
        case 13:
          return "Missing or empty zip file";
        case 14:
          return "Error writing to a file";
        case 15:
          return "Zip was unable to create a file to write to";
        case 16:
          return "Bad command line parameters";
        case 18:
          return "Zip could not open a specified file to read";
        case 19:
          return "Zip was compiled with options not supported on this system";
        default:
          return "Unknown";
      }
    }

    /// <summary>
    /// Maps an unzip exit code to its explanation; only 0 to 11, 50, 51 and 80 to 82 are listed,
    /// and any other code gives "Unknown".
    /// </summary>
    private static string GetUnzipExitCodeDescription(int exitCode)
    {
      switch (exitCode)
      {
        case 0:
          return "Normal; no errors or warnings detected.";
        case 1:
          return "One or more warning errors were encountered, but processing completed successfully anyway.  This includes zipfiles where one or more files was skipped due to unsupported compression method or encryption with an unknown password.";
        case 2:
          return "A generic error in the zipfile format was detected.  Processing may have completed successfully anyway; some broken zipfiles created by other archivers have simple workarounds.";
        case 3:
          return "A severe error in the zipfile format was detected.  Processing probably failed immediately.";
        case 4:
          return "Unzip was unable to allocate memory for one or more buffers during program initialization.";
        case 5:
          return "Unzip was unable to allocate memory or unable to obtain a tty to read the decryption password(s).";
        case 6:
          return "Unzip was unable to allocate memory during decompression to disk.";
        case 7:
          return "Unzip was unable to allocate memory during in-memory decompression.";
        case 8:
          return "[currently not used]";
        case 9:
          return "The specified zipfiles were not found.";
        case 10:
          return "Invalid options were specified on the command line.";
        case 11:
          return "No matching files were found.";
        case 50:
          return "The disk is (or was) full during extraction.";
        case 51:
          return "The end of the ZIP archive was encountered prematurely.";
        case 80:
          return "The user aborted unzip prematurely with control-C (or similar)";
        case 81:
          return "Testing or extraction of one or more files failed due to unsupported compression methods or unsupported decryption.";
        case 82:
          return "No files were found due to bad decryption password(s).  (If even one file is successfully processed, however, the exit status is 1.)";
        default:
          return "Unknown";
      }
    }

    /// <summary>
    /// Immutable result of one RunCommand call, read by ThrowIfFailed and its helpers.
    /// </summary>
    private class ProcessOutput
    {
      public ProcessOutput(bool didTimeout, int? exitCode, string stdErr)
      {
        this.DidTimeout = didTimeout;
        this.ExitCode = exitCode;
        this.StdErr = stdErr;
      }

      public bool DidTimeout { get; private set; }

      public int? ExitCode { get; private set; }

      public string StdErr { get; private set; }

      /// <summary>
      /// Requires all four: no timeout, an exit code present, that code zero, and stderr empty or
      /// whitespace. Any stderr text counts as failure even when the exit code is zero.
      /// </summary>
      public bool Success
      {
        get
        {
          return !this.DidTimeout && this.ExitCode.HasValue && this.ExitCode.Value == 0 && string.IsNullOrWhiteSpace(this.StdErr);
        }
      }
    }
  }
}
