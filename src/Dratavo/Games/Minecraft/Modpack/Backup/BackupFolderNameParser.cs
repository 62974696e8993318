/*
 * Takes a backup folder's timestamp from the Unix-seconds suffix after the last underscore in its
 * name, or else from the folder's UTC creation time.
 */
using System;
using System.IO;

namespace Dratavo.Games.Minecraft.Modpack.Backup
{
	public class BackupFolderNameParser
	{
		public DateTime GetBackupTimestamp(DirectoryInfo folder)
		{
			var timestamp = TryGetUnixTimestampFromFolderName(folder.Name);
			if(timestamp.HasValue)
			{
				return DateTimeOffset.FromUnixTimeSeconds(timestamp.Value).UtcDateTime;
			}
			return folder.CreationTimeUtc;
		}

		public long? TryGetUnixTimestampFromFolderName(string folderName)
		{
			var nameSplitIndex = folderName.LastIndexOf('_');
			if(nameSplitIndex < 0)
			{
				 return null;
			}

			// backup_1700000000 yields 1700000000; backup_old or a name without an underscore
			// yields null.
			if(!long.TryParse(folderName.Substring(nameSplitIndex + 1), out var timestamp))
			{
				return null;
			}

			return timestamp;
		}
	}
}
