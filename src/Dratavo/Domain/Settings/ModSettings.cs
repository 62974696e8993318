/*
 * Optional mod settings where null means unset. BackupSpaceInBytes is an int, so its largest value
 * is about 2 GB.
 */
namespace Dratavo.Domain.Settings
{
    public class ModSettings
    {
        public int? UpdateFrequencyInSecs { get; set; }

        public int? SimultaneousDownloads { get; set; }

        public int? BackupSpaceInBytes { get; set; }

        public int? DownloadTimeoutInSecs { get; set; }

        public string AppContentPath { get; set; }
    }
}
