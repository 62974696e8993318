using Dratavo.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Dratavo.Compression.Zip
{
	/// <summary>
	/// Wrapper for command-line utilities on Unix-based systems (Linux, OSX). <br />
	/// This requires that the executables `unzip` and `zip` are available.
	/// </summary>
	public class UnixZipUtils : IZipUtils
	{
		static readonly LogCategory Logger = new LogCategory("Zip Utils");
		/// <summary>
		/// Each external tool call gets 60000 ms before it is treated as timed out and killed.
		/// </summary>
		static readonly int OneMinuteTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

		#region IZipUtils

		/// <summary>
		/// unzip -o overwrites existing files without prompting. progressHandler is never used by
		/// this implementation.
		/// </summary>
		public void ExtractZip(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler = null)
		{
			if (zip == null) { throw new ArgumentNullException("zip"); }
			zip.Refresh();
			if (!zip.Exists) { throw new ArgumentException($"zip {zip.FullName} does not exist"); }
			if (destination == null) { throw new ArgumentNullException("destination"); }
			destination.EnsureExists();

			// unzip -o archive.zip -d ./destination/
			var output = RunUnzipCommand(workingDirectory: null, timeout: OneMinuteTimeout, args: new[]
				{
					"-o", 
					zip.FullName, 
					"-d",
					destination.FullName,
				});

			ThrowIfFailed($"Failed extracting zip file '{zip.FullName}' to '{destination.FullName}'",
						  output,
						  ZipType.Unzip);
		}

		public void ExtractTar(FileInfo zip, DirectoryInfo destination)
		{
			if (zip == null) { throw new ArgumentNullException("zip"); }
			zip.Refresh();
			if (!zip.Exists) { throw new ArgumentException($"tar {zip.FullName} does not exist"); }
			if (destination == null) { throw new ArgumentNullException("destination"); }
			destination.EnsureExists();

			// tar -zxf archive.tar.gz -C ./destination
			var output = RunUnzipTarCommand(workingDirectory: null, timeout: OneMinuteTimeout, args: new[]
				{
					"-zxf",
					zip.FullName,
					"-C",
					destination.FullName,
				});

			ThrowIfFailed($"Failed extracting tar.gz file '{zip.FullName}' to '{destination.FullName}'",
						  output,
						  ZipType.Tar);
		}

		public void DeleteEntries(FileInfo zip, String prefix)
		{
			if (zip == null) { throw new ArgumentNullException("zip"); }
			if (!zip.Exists) { throw new ArgumentException("zip '" + zip.FullName + "' did not exist", "zip"); }
			if (String.IsNullOrWhiteSpace(prefix)) { throw new ArgumentNullException("prefix"); }

			// Special-case handling if given a directory entry (as opposed to a file pattern to remove)
			const char backslash = '\\';
			const char forwardSlash = '/';
			const char asterisk = '*';
			while (prefix.IsLastCharIn(forwardSlash, backslash, asterisk)) // handle trailing slashes and wildcards
			{
				prefix = prefix.Substring(0, (prefix.Length - 1));
			}
			// For example, "foo/bar" becomes "foo/bar/*".
			prefix += $"{forwardSlash}{asterisk}"; // ensures prefix "foo/bar" would match "foo/bar/baz" but not "foo/barbeque/foo.txt"

			var output = RunZipCommand(workingDirectory: null, timeout: OneMinuteTimeout, args: new[]
				{
					zip.FullName,
					"-d",
					prefix,
				});

			ThrowIfFailed($"Failed deleting entries from zip file '{zip.FullName}' with prefix '{prefix}'",
						  output,
						  ZipType.Zip);
		}

		public void Zip(DirectoryInfo source, FileInfo destination, ZipUtils.ZipFileProcessHandler zipFileProcessHandler, ZipUtils.ZipFileCompletedHandler fileCompletedHandler = null,
			ZipUtils.ZipSaveProgressHandler saveProgressHandler = null, ZipUtils.ZipErrorHandler errorHandler = null)
		{
			if (source == null) { throw new ArgumentNullException("source"); }
			if (!source.Exists) { throw new ArgumentException("source '" + source.FullName + "' did not exist"); }
			if (destination == null) { throw new ArgumentNullException("destination"); }
			if (destination.Directory == null) { throw new ArgumentException("destination '" + destination.FullName + "' was invalid.  Failed to resolve directory."); }
			destination.Directory.EnsureExists();

			// Running from the source folder with "." makes entry paths relative to that folder.
			// The progress and error handlers are never called here.
			var output = RunZipCommand(workingDirectory: source, timeout: OneMinuteTimeout, args: new[]
				{
					"-r",
					destination.FullName,
					".",
				});

			ThrowIfFailed($"Failed zipping folder '{source.FullName}' and saving in '{destination.FullName}'",
						  output,
						  ZipType.Zip);
		}

		public void AddFolderContentsToZip(FileInfo zip, DirectoryInfo dirToInject)
		{
			if (zip == null) { throw new ArgumentNullException("zip"); }
			if (!zip.Exists) { throw new ArgumentException($"zip '{zip.FullName}' did not exist", nameof(zip)); }
			if (dirToInject == null) { throw new ArgumentNullException(nameof(dirToInject)); }
			if (!dirToInject.Exists) { throw new ArgumentException($"dirToInject '{dirToInject.FullName}' did not exist", nameof(dirToInject)); }
			
			// zip archive.zip -r ./
			var output = RunZipCommand(dirToInject, timeout: OneMinuteTimeout, args: new[]
			{
				"-r",
				zip.FullName,
				"."
			});

			ThrowIfFailed($"Failed injecting zip file '{zip.FullName}' with '{dirToInject.FullName}'", 
						  output, 
						  ZipType.Zip);
		}

		/// <summary>
		/// 7z archives go through the managed SharpCompress extractor: no 7z tool is assumed.
		/// </summary>
		public void Extract7Zip(FileInfo sevenZip, DirectoryInfo destination)
		{
			if (sevenZip == null) { throw new ArgumentNullException(nameof(sevenZip)); }
			if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
			new Extract.SharpCompressExtractor().Extract(sevenZip.FullName, destination.FullName);
		}

		/// <summary>
		/// Written with SharpZipLib, as the zip tool cannot give an entry a name other than its path.
		/// </summary>
		public void ZipFiles(string filename, System.Collections.Generic.IEnumerable<ZipItem> zipItems)
		{
			using (var zipFile = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(filename))
			{
				zipFile.BeginUpdate();
				foreach (var item in zipItems)
				{
					zipFile.Add(item.FullPath, item.Name);
				}
				zipFile.CommitUpdate();
			}
		}

		#endregion IZipUtils

		#region Private Helpers

		private static ProcessOutput RunUnzipCommand(DirectoryInfo workingDirectory, int timeout, params string[] args)
		{
			return RunCommand("unzip", workingDirectory, timeout, args);
		}

		private static ProcessOutput RunUnzipTarCommand(DirectoryInfo workingDirectory, int timeout, params string[] args)
		{
			return RunCommand("tar", workingDirectory, timeout, args);
		}

		private static ProcessOutput RunZipCommand(DirectoryInfo workingDirectory, int timeout, params string[] args)
		{
			return RunCommand("zip", workingDirectory, timeout, args);
		}

		/// <summary>
		/// Creates a process to run the specified command line application, waits for the application to exit and then returns output from Stdout, Stderr and the exit code.
		/// </summary>
		private static ProcessOutput RunCommand(string exeFileName, DirectoryInfo workingDirectory, int timeout, params string[] args)
		{
			if (String.IsNullOrWhiteSpace(exeFileName)) { throw new ArgumentNullException(nameof(exeFileName)); }

			// Null arguments are dropped. The others are quoted so each one reaches the tool as a
			// single argument even when it holds spaces.
			args = (args ?? new string[0])
				.Where(arg => arg != null) // Remove null entries
				.Select(arg => EscapeArgument(arg))
				.ToArray();

			if (workingDirectory != null)
			{
				workingDirectory.EnsureExists();
			}

			bool didTimeout = false;
			var startInfo = new ProcessStartInfo
			{
				FileName = exeFileName,
				Arguments = (args != null ? String.Join(" ", args) : null),
				WorkingDirectory = (workingDirectory != null ? workingDirectory.FullName : null),
				CreateNoWindow = true,
				UseShellExecute = false,
				RedirectStandardError = true,
			};

			string stderr;
			var stderrBuilder = new StringBuilder();

			var process = new Process { StartInfo = startInfo };
			process.ErrorDataReceived += (sender, e) =>
			{
				if (e.Data != null)
				{
					lock (stderrBuilder)
					{
						stderrBuilder.AppendLine(e.Data);
					}
				}
			};
			process.Start();
			// stderr is read asynchronously while waiting, so a hung process still times out.
			// stdout is not redirected.
			process.BeginErrorReadLine();

			// Either wait for the process to exit or timeout and kill it
			if (timeout > 0)
			{
				// A timeout of zero or less waits with no limit.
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

			// ensure we didn't time out
			if (didTimeout)
			{
				process.Kill();
			}

			lock (stderrBuilder)
			{
				stderr = stderrBuilder.ToString();
			}

			// After Kill the exit code may not be readable, so SafeExitCode returns null in that
			// case instead of throwing.
			var exitCode = process.SafeExitCode();
			process.Close();

			return new ProcessOutput(didTimeout, exitCode, stderr);
		}

		/// <summary>
		/// Quotes an argument containing whitespace or quotes so that it is passed to the process as a single argument.
		/// </summary>
		private static string EscapeArgument(string arg)
		{
			// An argument with no space, tab or quote is passed through unchanged.
			if (arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
			{
				return arg;
			}

			var escaped = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char ch in arg)
			{
				if (ch == '\\')
				{
					backslashes++;
					continue;
				}

				if (ch == '"')
				{
					// Backslashes just before a quote are doubled and one more is added to escape
					// the quote itself. For example, a\" becomes a\\\".
					escaped.Append('\\', backslashes * 2 + 1);
				}
				else
				{
					escaped.Append('\\', backslashes);
				}
				escaped.Append(ch);
				backslashes = 0;
			}
			// Trailing backslashes are doubled so the closing quote is not escaped.
			escaped.Append('\\', backslashes * 2);
			escaped.Append('"');
			return escaped.ToString();
		}

		/// <summary>
		/// Check that process finished successfully (exit code zero and no errors) and throws ZipUtilsException if not.
		/// </summary>
		private static void ThrowIfFailed(string description, ProcessOutput output, ZipType zipType)
		{
			if (output.Success)
			{
				return;
			}

			string errorStart = $"Failed to {(zipType == ZipType.Zip ? "zip" : "unzip")} [{GetFailureReason(output)}]. {GetDescription(output, zipType)}";
			Logger.Error($"{errorStart}\r\n{description}", output);

			// Only unzip's exit code 50 (disk full) is mapped to an IOException. Timeouts and zip
			// or tar codes always give a plain ZipUtilsException.
			bool knownIoException = (
				zipType == ZipType.Unzip // not doing this for zip seeing as how the error codes are for unzip
				&& !output.DidTimeout
				&& output.ExitCode == 50); // noticed IOException for disk full when unzipping
			if (knownIoException)
			{
				throw new ZipUtilsException(errorStart,
					new IOException(errorStart,
						28)); // 28 == ERROR_DISK_FULL (http://msdn.microsoft.com/en-us/library/windows/desktop/ms681382(v=vs.85).aspx)
			}
			else
			{
				throw new ZipUtilsException(errorStart);
			}
		}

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

		private static string GetDescription(ProcessOutput output, ZipType zipType)
		{
			if (output.Success)
			{
				return "";
			}

			var description = new StringBuilder();
			if (output.ExitCode.HasValue)
			{
				if (output.ExitCode.Value != 0)
				{
					// A tar exit code is described with the unzip code table.
					description.AppendLine(zipType == ZipType.Zip ? GetZipExitCodeDescription(output.ExitCode.Value) : GetUnzipExitCodeDescription(output.ExitCode.Value));
					description.AppendLine();
				}
			}

			if (!string.IsNullOrWhiteSpace(output.StdErr))
			{
				description.AppendLine(output.StdErr);
			}

			return description.ToString();
		}

		private static string GetZipExitCodeDescription(int exitCode)
		{
			switch (exitCode)
			{
				case 0:
					return $"Normal; no errors or warnings detected.";
				case 2:
					return $"Unexpected end of zip file.";
				case 3:
					return $"A generic error in the zipfile format was detected.  Processing may have completed successfully anyway; some broken zipfiles created by other archivers have simple workarounds.";
				case 4:
					return $"Zip was unable to allocate memory for one or more buffers during program initialization.";
				case 5:
					return $"A severe error in the zipfile format was detected.  Processing probably failed immediately.";
				case 6:
					return $"Entry too large to be processed (such as input files larger than 2 GB  when  not  using Zip64 or trying to read an existing archive that is too large) or entry too large to be split with zipsplit";
				case 7:
					return $"Invalid comment format";
				case 8:
					return $"Zip -T failed or out of memory";
				case 9:
					return $"The user aborted zip prematurely with control-C (or similar)";
				case 10:
					return $"Zip encountered an error while using a temp file";
				case 11:
					return $"Read or seek error";
				case 12:
					return $"Zip has nothing to do";
				case 13:
					return $"Missing or empty zip file";
				case 14:
					return $"Error writing to a file";
				case 15:
					return $"Zip was unable to create a file to write to";
				case 16:
					return $"Bad command line parameters";
				case 18:
					return $"Zip could not open a specified file to read";
				case 19:
					return $"Zip was compiled with options not supported on this system";
				default:
					return $"Unknown";
			}
		}

		private static string GetUnzipExitCodeDescription(int exitCode)
		{
			switch (exitCode)
			{
				case 0:
					return $"Normal; no errors or warnings detected.";
				case 1:
					return $"One or more warning errors were encountered, but processing completed successfully anyway.  This includes zipfiles where one or more files was skipped due to unsupported compression method or encryption with an unknown password.";
				case 2:
					return $"A generic error in the zipfile format was detected.  Processing may have completed successfully anyway; some broken zipfiles created by other archivers have simple workarounds.";
				case 3:
					return $"A severe error in the zipfile format was detected.  Processing probably failed immediately.";
				case 4:
					return $"Unzip was unable to allocate memory for one or more buffers during program initialization.";
				case 5:
					return $"Unzip was unable to allocate memory or unable to obtain a tty to read the decryption password(s).";
				case 6:
					return $"Unzip was unable to allocate memory during decompression to disk.";
				case 7:
					return $"Unzip was unable to allocate memory during in-memory decompression.";
				case 8:
					return $"[currently not used]";
				case 9:
					return $"The specified zipfiles were not found.";
				case 10:
					return $"Invalid options were specified on the command line.";
				case 11:
					return $"No matching files were found.";
				case 50:
					return $"The disk is (or was) full during extraction.";
				case 51:
					return $"The end of the ZIP archive was encountered prematurely.";
				case 80:
					return $"The user aborted unzip prematurely with control-C (or similar)";
				case 81:
					return $"Testing or extraction of one or more files failed due to unsupported compression methods or unsupported decryption.";
				case 82:
					return $"No files were found due to bad decryption password(s).  (If even one file is successfully processed, however, the exit status is 1.)";
				default:
					return $"Unknown";
			}
		}

		#endregion Private Helpers

		#region Private Types

		/// <summary>
		/// The output from a process that was started with arguments. This does not read stdout at all (this will change if ever needed).
		/// </summary>
		private class ProcessOutput
		{
			public bool DidTimeout { get; private set; }
			public int? ExitCode { get; private set; }
			/// <summary>
			/// Output written to Stderr by the process during execution.
			/// </summary>
			public string StdErr { get; private set; }

			public ProcessOutput(bool didTimeout, int? exitCode, string stdErr)
			{
				this.DidTimeout = didTimeout;
				this.ExitCode = exitCode;
				this.StdErr = stdErr;
			}

			/// <summary>
			/// True if process completed without timing out, exit code was zero and StdErr output was empty. <br />
			/// Otherwise this will be false indicating the process encountered unexpected errors.
			/// </summary>
			public bool Success
			{
				get
				{
					// Any output on stderr counts as failure even when the exit code is 0, so
					// warnings written there make the call throw.
					return (!DidTimeout && ExitCode.HasValue && ExitCode.Value == 0 && String.IsNullOrWhiteSpace(StdErr));
				}
			}
		}

		private enum ZipType
		{
			Zip,
			Unzip,
			Tar,
		}

		#endregion Private Types
	}
}
