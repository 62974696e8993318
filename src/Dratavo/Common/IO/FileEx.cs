/*
 * Reads files while letting other processes keep them open, and writes files atomically: the
 * content goes to a temporary file in the destination's folder, is flushed to disk, then moved
 * over the target. AtomicWriteAllText and AtomicWrite use the fixed name path + ".tmp" and
 * overwrite any leftover copy, while AtomicWriteAllBytes uses a fresh GUID name that must not
 * exist yet. Both routes go through AtomicWriteStream, which deletes the temporary file on any
 * failure and rethrows. MoveOverwriting uses a native replace-on-move call on Windows and
 * File.Replace or File.Move elsewhere.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Dratavo.Extensions;
using Dratavo.Logging;

namespace Dratavo.Common.IO
{
	public static class FileEx
	{
		/// <summary>
		/// Flag for MoveFileExW that lets the move replace an existing destination instead of
		/// failing.
		/// </summary>
		private const uint kMoveFileReplaceExisting = 0x00000001;

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool MoveFileExW(string existingFileName, string newFileName, uint flags);

		public static FileStream OpenRead(string path)
		{
			// FileShare.ReadWrite lets the open succeed while another process still has the file
			// open for writing.
			return new FileStream(
				path,
				FileMode.Open,
				FileAccess.Read,
				FileShare.ReadWrite,
				4096,
				FileOptions.SequentialScan
			);
		}

		public static StreamReader OpenText(string path)
		{
			var file = OpenRead(path);
			// If building the reader throws, the stream opened above would have no owner, so it is
			// disposed here before rethrowing.
			try
			{
				return new StreamReader(file);
			}
			catch
			{
				file?.Dispose();
				throw;
			}
		}

		public static string ReadAllText(string path)
		{
			using var reader = OpenText(path);
			return reader.ReadToEnd();
		}

		public static void AtomicWriteAllText(string path, string contents)
		{
			AtomicWrite(path, writer => writer.Write(contents));
		}

		public static void AtomicWrite(string path, Action<TextWriter> write)
		{
			AtomicWriteStream(path, path + ".tmp", FileMode.Create, file =>
			{
				// UTF-8 without a byte order mark that throws on invalid characters; leaveOpen is
				// true because AtomicWriteStream owns and disposes the stream.
				using var writer = new StreamWriter(file, new UTF8Encoding(false, true), 1024, true);

				write(writer);
			});
		}

		public static void AtomicWriteAllBytes(string path, byte[] bytes)
		{
			// A unique name in the destination's own folder keeps the final move within one
			// directory, and CreateNew fails rather than overwrite anything.
			var tmp = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), $"{Guid.NewGuid():N}.tmp");

			AtomicWriteStream(path, tmp, FileMode.CreateNew, file => file.Write(bytes, 0, bytes.Length));
		}

		private static void AtomicWriteStream(string path, string tmp, FileMode tmpMode, Action<FileStream> write)
		{
			var file = new FileStream(tmp, tmpMode, FileAccess.Write, FileShare.None, 65536);

			try
			{
				using (file)
				{
					write(file);
					// Flush(true) pushes buffered data to disk before the rename, so the target is
					// only replaced by fully written content.
					file.Flush(true);
				}

				// The move runs only after the stream is closed; on any failure the catch removes
				// the temporary file.
				MoveOverwriting(tmp, path);
			}
			catch
			{
				try
				{
					File.Delete(tmp);
				}
				catch (Exception ex)
				{
					// A failed cleanup is only logged, so the original exception is the one
					// rethrown.
					Dratavo.Logging.Logger.Warn(ex, $"Failed to delete {tmp}");
				}

				throw;
			}
		}

		private static void MoveOverwriting(string source, string destination)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				if (!MoveFileExW(
					Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(source),
					Dratavo.Extensions.PathExtensions.PatchForLongPathSupport(destination),
					kMoveFileReplaceExisting)
				)
				{
					// Converts the Win32 error left by the failed call into a .NET exception.
					Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
				}
			}
			else
			{
				// File.Replace needs an existing destination, so a missing one is handled with a
				// plain move.
				if (File.Exists(destination))
				{
					File.Replace(source, destination, null);
				}
				else
				{
					File.Move(source, destination);
				}
			}
		}
		
		public static void SetPermissiveFilePermissions(string filePath)
		{
		}
		
		/// <summary>
		/// Returns true only when a file was found and deleted; a missing file gives false.
		/// </summary>
		public static bool DeleteFileIfExists(string filePath)
		{
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
				return true;
			}
			return false;
		}

		public static void RemoveFileReadonlyAttribute(string filePath)
		{
			var attributes = File.GetAttributes(filePath);
			if (attributes.HasFlag(FileAttributes.ReadOnly))
			{
				// Clears just the read-only bit and keeps every other attribute; nothing is
				// written when the bit is already clear.
				var removedAttrs = attributes & ~FileAttributes.ReadOnly;
				File.SetAttributes(filePath, removedAttrs);
			}
		}

		public static void RemoveFileHiddenAttribute(string filePath)
		{
			var attributes = File.GetAttributes(filePath);
			if (attributes.HasFlag(FileAttributes.Hidden))
			{
				var removedAttrs = attributes & ~FileAttributes.Hidden;
				File.SetAttributes(filePath, removedAttrs);
			}
		}
	}
}
