/*
 * Performs zip operations in-process with the Ionic.Zip and SharpZipLib libraries. ExtractZip
 * extracts with Ionic and, when Ionic's ZipException carries the duplicate-key message matched by
 * ShouldFallbackToDifferentLibrary, retries the whole extraction with SharpZipLib. Both paths
 * write entries one by one through a loop that sanitises names and refuses any path outside the
 * destination. Zip and Inject build archives with Ionic, while DeleteEntries edits the archive
 * through SharpZipLib's update mode. Apart from the static logger and the message constant, no
 * state is shared between calls.
 */
namespace Dratavo.Radium.InstallManagement.Zip
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  using Dratavo.Common.Extensions;
  using Dratavo.Logging;

  using Ionic.Zip;

  public class WindowsZipUtils : IZipUtils
  {
    /// <summary>
    /// Text of the .NET exception raised when a dictionary is given a key it already holds; matched
    /// by ShouldFallbackToDifferentLibrary.
    /// </summary>
    private static readonly string kIonicErrorCaseSensative = "An item with the same key has already been added.";

    private static readonly LogCategory Logger = new LogCategory("Zip Utils");

    public void ExtractZip(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler = null)
    {
      if (zip == null)
      {
        throw new ArgumentNullException("zip");
      }

      zip.Refresh();
      if (!zip.Exists)
      {
        throw new ArgumentException("zip '" + zip.FullName + "' did not exist");
      }

      if (destination == null)
      {
        throw new ArgumentNullException("destination");
      }

      try
      {
        this.IonicExtractAll(zip, destination, progressHandler);
      }
      catch (ZipException ex)
      {
        // Only ZipException is inspected here; any other exception, and any ZipException failing
        // the fallback test, leaves this method. The SharpZipLib retry starts again from the first
        // entry, and FileMode.Create truncates any file Ionic already wrote.
        if (this.ShouldFallbackToDifferentLibrary(ex))
        {
          this.SharpExtractAll(zip, destination, progressHandler);
        }
        else
        {
          throw ex;
        }
      }
    }

    /// <summary>
    /// Opens the archive with Ionic, creates destination if needed and extracts through
    /// ExtractIonicAllToStreams; the ZipFile is disposed when the block ends.
    /// </summary>
    private void IonicExtractAll(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler)
    {
      using (var zf = new ZipFile(zip.FullName))
      {
        if (!destination.Exists)
        {
          destination.Create();
        }

        if (progressHandler != null)
        {
          // Forwards only the after-entry event, passing the entries extracted so far, the total
          // and whether the current entry is a directory.
          zf.ExtractProgress += (sender, args) =>
          {
            if (args.EventType != ZipProgressEventType.Extracting_AfterExtractEntry)
            {
              return;
            }

            progressHandler.Invoke(args.EntriesExtracted, args.EntriesTotal, args.CurrentEntry.IsDirectory);
          };
        }

        this.ExtractIonicAllToStreams(zf, destination);
      }
    }

    private void SharpExtractAll(FileInfo zip, DirectoryInfo destination, ZipUtils.UnzipProgressHandler progressHandler)
    {
      using (var zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip.FullName))
      {
        if (!destination.Exists)
        {
          destination.Create();
        }

        this.ExtractSharpAllToStreams(zf, destination);
      }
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

      // BeginUpdate collects the deletions and CommitUpdate applies them by rewriting the archive.
      // prefix is compared as plain text with a case-sensitive StartsWith and no wildcard
      // handling, so "plugins" also matches "plugins2/a.txt".
      using (var zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip.FullName))
      {
        zf.BeginUpdate();

        var entriesToDelete = zf.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Where(entry => entry.Name.StartsWith(prefix));
        foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in entriesToDelete)
        {
          // A failure on one entry is logged at Info level and the loop moves on, so the remaining
          // deletions still commit.
          try
          {
            zf.Delete(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(entry.Name));
          }
          catch
          {
            Logger.Info(string.Format("Error deleting files with prefix '{0}' from '{1}'", prefix, zip.FullName));
          }
        }

        zf.CommitUpdate();
        zf.Close();
      }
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

      using (var zip = new Ionic.Zip.ZipFile())
      {
        if (addProgressHandler != null)
        {
          zip.AddProgress += (sender, args) =>
          {
            if (args.CurrentEntry == null)
            {
              return;
            }

            addProgressHandler(args.CurrentEntry.FileName);
          };
        }

        if (saveProgressHandler != null)
        {
          zip.SaveProgress += (sender, args) => saveProgressHandler(args.EventType, args.CurrentEntry != null ? args.CurrentEntry.FileName : null, args.EntriesSaved, args.EntriesTotal);
        }

        if (errorHandler != null)
        {
          zip.ZipError += (sender, args) => errorHandler(args.FileName);
        }

        // A threshold of -1 turns off Ionic's parallel deflate, so entries are compressed on the
        // calling thread.
        zip.ParallelDeflateThreshold = -1;
        // AddDirectory stores the folder's contents at the archive root, so entry names are
        // relative to source.
        zip.AddDirectory(source.FullName);
        zip.Save(destination.FullName);
      }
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

      // Injection runs in two passes: Ionic updates a copy of the archive in memory with the
      // folder's files, then the original file is rewritten entry by entry from that copy. The
      // whole updated archive is held in memory at once.
      using (var tempFile = new MemoryStream())
      {
        using (var zipToUpdate = ZipFile.Read(zip.FullName))
        {
          zipToUpdate.UpdateDirectory(dirToInject.FullName);
          zipToUpdate.Save(tempFile);
        }

        // Rewinds the stream so Ionic reads the archive from its start rather than from the end
        // where Save left it.
        tempFile.Position = 0;

        using (var output = new ZipOutputStream(zip.FullName))
        {
          using (var tokenZip = ZipFile.Read(tempFile))
          {
            foreach (var token in tokenZip)
            {
              // Each entry is decompressed from the in-memory copy and recompressed into the new
              // file under the same name.
              output.PutNextEntry(token.FileName);
              token.Extract(output);
            }
          }
        }
      }
    }

    /// <summary>
    /// Writes every entry under targetFolder, checking each before touching the disk; an entry that
    /// fails any step is logged and stops the extraction with the exception.
    /// </summary>
    private void ExtractIonicAllToStreams(ZipFile zipFile, DirectoryInfo targetFolder)
    {
      // Loop through all the files in the zip archive...
      foreach (ZipEntry entry in zipFile.Entries)
      {
        var illegalChars = Path.GetInvalidFileNameChars().ToList();
        illegalChars.Remove('\\'); //removing these due to the directory path check 
        illegalChars.Remove('/'); //removing these due to the directory path check 

        // Each '/'-separated part has the characters invalid in a file name replaced with '_', so
        // on Windows "docs/a:b.txt" becomes "docs/a_b.txt"; ".." holds no such character and
        // passes through unchanged.
        var sanitisedNameParts = entry.FileName.Split('/').Select(element => illegalChars.Aggregate(element, (c, current) => c.Replace(current, '_'))).ToList();

        var sanitisedFileName = string.Join("/", sanitisedNameParts);
        var targetFilePath = Path.GetFullPath(Path.Combine(targetFolder.FullName, sanitisedFileName));

        // The folder is compared with a trailing separator so that C:\out does not accept a
        // sibling path such as C:\out2\x.
        var sanitisedTargetFolderFullName = targetFolder.FullName.EndsWith("" + Path.DirectorySeparatorChar) ? targetFolder.FullName : targetFolder.FullName + Path.DirectorySeparatorChar;

        // GetFullPath has already resolved any "..", so an entry like "../x.txt" lands outside
        // targetFolder and aborts the whole extraction with an IOException; the comparison ignores
        // case.
        if (!targetFilePath.StartsWith(sanitisedTargetFolderFullName, StringComparison.InvariantCultureIgnoreCase))
        {
          throw new IOException("Aborting unzip due to attempt to unzip entry with relative pathname in file: " + targetFilePath);
        }

        // Try and create the target folder...
        try
        {
          // The parent folder is created for every entry, directory entries included, so empty
          // folders from the archive still appear on disk.
          Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath) ?? string.Empty);
        }
        catch
        {
          Logger.Error("Error attempting to create target folder {0}.".FormatWith(Path.GetDirectoryName(targetFilePath)));
          throw;
        }

        // If the last character of the 'entry.Name' is the DirectorySeperatorChar, then it is assumed to be a folder, not a filename or other.
        if (!entry.IsDirectory && !(entry.FileName.EndsWith("" + Path.DirectorySeparatorChar)))
        {
          try
          {
            // FileMode.Create replaces an existing file of the same name.
            using (var fileStream = new FileStream(targetFilePath, FileMode.Create))
            {
              entry.Extract(fileStream);
            }
          }
          catch
          {
            Logger.Error("Error attempting to unzip file " + entry.FileName + " from archive " + zipFile.Name + " to destination " + sanitisedFileName);
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Same steps and rules as ExtractIonicAllToStreams, applied to SharpZipLib entries, with each
    /// file's data copied from GetInputStream.
    /// </summary>
    private void ExtractSharpAllToStreams(ICSharpCode.SharpZipLib.Zip.ZipFile zipFile, DirectoryInfo targetFolder)
    {
      // Loop through all the files in the zip archive...
      foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry in zipFile)
      {
        var illegalChars = Path.GetInvalidFileNameChars().ToList();
        illegalChars.Remove('\\'); //removing these due to the directory path check 
        illegalChars.Remove('/'); //removing these due to the directory path check 

        var sanitisedNameParts = zipEntry.Name.Split('/').Select(element => illegalChars.Aggregate(element, (c, current) => c.Replace(current, '_'))).ToList();

        var sanitisedFileName = string.Join("/", sanitisedNameParts);
        var targetFilePath = Path.GetFullPath(Path.Combine(targetFolder.FullName, sanitisedFileName));

        var sanitisedTargetFolderFullName = targetFolder.FullName.EndsWith("" + Path.DirectorySeparatorChar) ? targetFolder.FullName : targetFolder.FullName + Path.DirectorySeparatorChar;

        if (!targetFilePath.StartsWith(sanitisedTargetFolderFullName, StringComparison.InvariantCultureIgnoreCase))
        {
          throw new IOException("Aborting unzip due to attempt to unzip entry with relative pathname in file: " + targetFilePath);
        }

        // Try and create the target folder...
        try
        {
          Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath) ?? string.Empty);
        }
        catch
        {
          Logger.Error("Error attempting to create target folder {0}.".FormatWith(Path.GetDirectoryName(targetFilePath)));
          throw;
        }

        // If the last character of the 'entry.Name' is the DirectorySeperatorChar, then it is assumed to be a folder, not a filename or other.
        if (!zipEntry.IsDirectory && !(zipEntry.Name.EndsWith("" + Path.DirectorySeparatorChar)))
        {
          try
          {
            using (var fileStream = new FileStream(targetFilePath, FileMode.Create))
            {
              zipFile.GetInputStream(zipEntry).CopyTo(fileStream);
            }
          }
          catch
          {
            Logger.Error("Error attempting to unzip file " + zipEntry.Name + " from archive " + zipFile.Name + " to destination " + sanitisedFileName);
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Returns true only when the exception has an inner exception that itself has an inner
    /// exception whose message contains kIonicErrorCaseSensative; any shorter chain returns false,
    /// so ExtractZip rethrows.
    /// </summary>
    private bool ShouldFallbackToDifferentLibrary(ZipException ex)
    {
      if (ex.InnerException == null)
      {
        return false;
      }

      if (ex.InnerException.InnerException == null)
      {
        return false;
      }

      // NOTE: Ionic fails on archives holding entries whose names differ only by capitalization,
      // so in that case we fall back to SharpZipLib.
      if (ex.InnerException.InnerException.Message.Contains(kIonicErrorCaseSensative))
      {
        return true;
      }

      return false;
    }
  }
}
