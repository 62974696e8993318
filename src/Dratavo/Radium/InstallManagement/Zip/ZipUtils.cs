/*
 * Static entry point for archive work: ZIP extraction, entry deletion, zipping and injection are
 * forwarded to one of two lazily created IZipUtils implementations, while LZMA files are decoded
 * here with the SevenZip decoder. ExtractZipWithExecutables uses MacZipUtils, and every other ZIP
 * call uses WindowsZipUtils. Small extension helpers for directories, strings and processes sit
 * alongside.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ionic.Zip;
using SevenZip.Compression.LZMA;

namespace Dratavo.Radium.InstallManagement.Zip
{
	public static class ZipUtils
	{
		public const string LogCategory = "Zip Utils";

		public delegate void UnzipProgressHandler(int numExtracted, int total, bool isDirectory);
		public delegate void ZipAddProgressHandler(string fileName);
		public delegate void ZipSaveProgressHandler(ZipProgressEventType eventType, string fileName, int numSaved, int total);
		public delegate void ZipErrorHandler(string fileName);

		#region Instancing

		/// <summary>
		/// Neither implementation is built until Instance or InstanceWithExecutables is first read,
		/// and the default Lazy mode creates each one only once even if first calls run at the same
		/// time.
		/// </summary>
		private static readonly Lazy<IZipUtils> _instance = ProvideZipUtils(false);
		private static readonly Lazy<IZipUtils> _instanceWithExecutables = ProvideZipUtils(true);

		private static Lazy<IZipUtils> ProvideZipUtils(bool withExecutables)
		{
			if (withExecutables)
			{
				return new Lazy<IZipUtils>(() => new MacZipUtils());
			}

			return new Lazy<IZipUtils>(() => new WindowsZipUtils());
			
		}

		private static IZipUtils Instance
		{
			get
			{
				return _instance.Value;
			}
		}

		private static IZipUtils InstanceWithExecutables
		{
			get { return _instanceWithExecutables.Value; }
		}

		#endregion

		#region Interface

		public static void ExtractZip(FileInfo zip, DirectoryInfo destination, UnzipProgressHandler progressHandler = null)
		{
			Instance.ExtractZip(zip, destination, progressHandler);
		}

		public static void ExtractZipWithExecutables(FileInfo zip, DirectoryInfo destination, UnzipProgressHandler progressHandler = null)
		{
			InstanceWithExecutables.ExtractZip(zip, destination, progressHandler);
		}
		
		public static void ExtractLzma(FileInfo lzmaFile, FileInfo destination, UnzipProgressHandler progressHandler = null)
		{
			if (lzmaFile == null)
				throw new ArgumentNullException("lzmaFile");
			// Refresh reloads the cached Exists flag, so a file created after this FileInfo was
			// built is still seen.
			lzmaFile.Refresh();
			if (!lzmaFile.Exists)
				throw new ArgumentException("lzmaFile '" + lzmaFile.FullName + "' did not exist");
			if (destination == null)
				throw new ArgumentNullException("destination");
			destination.Refresh();
			// Directory is null when the path has no parent, so such a destination is rejected
			// before anything is written.
			if (destination.Directory == null)
				throw new ArgumentException("destination '" + destination.FullName + "' was invalid.  Failed to resolve directory.");
			EnsureExists(destination.Directory);

			// The whole file is read into memory, and Decompress expects the LZMA header at index
			// 0.
			byte[] data = File.ReadAllBytes(lzmaFile.FullName);

			byte[] processedFile = Decompress(data, 0, data.Length);

			File.WriteAllBytes(destination.FullName, processedFile);
		}

		public static void DeleteEntries(FileInfo zipFile, string prefix)
		{
			Instance.DeleteEntries(zipFile, prefix);
		}

		public static void Zip(DirectoryInfo source, FileInfo destination, ZipAddProgressHandler addProgressHandler = null, ZipSaveProgressHandler saveProgressHandler = null, ZipErrorHandler errorHandler = null)
		{
			Instance.Zip(source, destination, addProgressHandler, saveProgressHandler, errorHandler);
		}

		public static void Inject(FileInfo zip, DirectoryInfo dirToInject)
		{
			Instance.Inject(zip, dirToInject);
		}

		#endregion

        #region Extensions
		/// <summary>
		/// Returns whether the directory already existed, so false means it was just created.
		/// </summary>
		public static bool EnsureExists(this DirectoryInfo directory)
		{
			if (directory == null)
				throw new ArgumentNullException("directory");
			bool result = directory.Exists;
			if (!result)
				directory.Create();
			return result;
		}

		public static bool IsLastCharIn(this String str, params Char[] chars)
		{
			// An empty string or an empty or null chars array gives false.
			if (chars == null || chars.Length == 0 || str.Length == 0) return false;

			char lastStrChar = str[str.Length - 1];

			return chars.Contains(lastStrChar);
		}

		/// <summary>
		/// Returns the Exit Code...
		/// returns null on fail...
		/// </summary>
		public static int? SafeExitCode(this Process process)
		{
			// ExitCode throws while the process is still running or was never started; SafeGet
			// turns that into null.
			return SafeGet<int?>(() => process.ExitCode);
		}

		/// <summary>
		/// Any exception from getter is swallowed and exceptionValue is returned, which is
		/// default(T) unless a value is given.
		/// </summary>
		public static T SafeGet<T>(Func<T> getter, T exceptionValue = default(T))
		{
			try
			{
				return getter();
			}
			catch
			{
				return exceptionValue;
			}
		}

		#endregion


		/// <summary>
		/// Expects 5 decoder property bytes, then an 8-byte output length read with BitConverter,
		/// then the compressed stream.
		/// </summary>
		public static byte[] Decompress(byte[] input, int offset, int length)
		{
			using (var compressed = new MemoryStream(input, offset, length))
			using (var decompressed = new MemoryStream())
			{
				var decoder = new Decoder();
				var properties = new byte[5];
				var decompressedLength = new byte[8];
				compressed.Read(properties, 0, 5);
				compressed.Read(decompressedLength, 0, 8);

				decoder.SetDecoderProperties(properties);
				// The input size is input.Length minus the 13 header bytes, so a 1,000-byte file
				// from ExtractLzma gives 987. The output size comes from the header.
				decoder.Code(compressed, decompressed, input.Length - 13, BitConverter.ToInt64(decompressedLength, 0), null);

				return decompressed.ToArray();
			}
		}

	}
}
