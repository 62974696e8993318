/*
 * Extension helpers for DirectoryInfo: a file search over several patterns, checks for a
 * version-control working copy by marker folder or marker file, emptiness checks, and a recursive
 * total of file sizes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Common.Extensions
{
	public static class DirectoryInfoExtensions
	{
		private static readonly string[] _workingCopyFolders = new string[] { ".svn", ".git", ".hg" };
		private static readonly string[] _workingCopyMarkerFiles = new string[] { ".method" };

		public static IEnumerable<FileInfo> GetMatchingFiles( this DirectoryInfo directory, string searchPatterns, SearchOption searchOption )
		{
			// Patterns are separated by ';', so "*.cs;*.txt" runs two searches; a file matching
			// both patterns is added twice, since results are not de-duplicated.
			string[] patterns = searchPatterns.Split( ';' );
			List<FileInfo> files = new List<FileInfo>();

			foreach ( string filter in patterns )
			{
				// Each search is copied into the list, so the whole result is gathered before
				// returning.
				files.AddRange( directory.EnumerateFiles( filter, searchOption ) );
			}

			return files;
		}

		public static bool ContainsRepoFolder( this DirectoryInfo di )
		{
			foreach ( string folder in _workingCopyFolders )
			{
				if ( Directory.Exists( Path.Combine( di.FullName, folder ) ) )
				{
					return true;
				}
			}
			return false;
		}

		public static bool ContainsWorkingCopyMarker( this DirectoryInfo di )
		{
			if ( di == null )
			{
				return false;
			}
			// Repository folders are checked first; marker files are only looked for when none of
			// those folders exists.
			if ( ContainsRepoFolder( di ) )
			{
				return true;
			}

			foreach ( string file in _workingCopyMarkerFiles )
			{
				if ( File.Exists( Path.Combine( di.FullName, file ) ) )
				{
					return true;
				}
			}
			return false;
		}

		public static bool HasDirectories( this DirectoryInfo dir )
		{
			// Checking Exists first means a missing directory reports no subdirectories instead of
			// throwing, so IsEmpty returns true for it.
			if ( dir.Exists )
			{
				return dir.EnumerateDirectories().Any();
			}
			return false;
		}

		public static bool HasFiles( this DirectoryInfo dir )
		{
			if ( dir.Exists )
			{
				return dir.EnumerateFiles().Any();
			}
			return false;
		}

		public static bool IsEmpty( this DirectoryInfo dir )
		{
			return !dir.HasFiles() &&
				   !dir.HasDirectories();
		}


		/// <summary>
		/// Calculates the size of a directory.
		/// </summary>
		/// <param name="directoryInfo">Directory info.</param>
		/// <returns>Directory size in bytes.</returns>
		public static long GetDirectorySize( this DirectoryInfo directoryInfo )
		{
			long totalSize = 0L;
			//Process files
			var fileEnumerator = directoryInfo.EnumerateFiles();
			foreach ( FileInfo file in fileEnumerator )
			{
				totalSize += file.Length;
			}

			//Process subdirectories
			var dirEnumerator = directoryInfo.EnumerateDirectories();
			foreach ( DirectoryInfo dir in dirEnumerator )
			{
				// Each subdirectory's total is added, so the result covers files at every depth.
				totalSize += GetDirectorySize( dir ); //Call self to process subdirectory
			}

			return totalSize;
		}
	}
}
