/*
 * This pub-sub argument reports game detection progress. It gives the current volume label and its
 * index out of the total volume count, a progress value, and the root folder and current folder
 * being scanned.
 */
using Dratavo.Radium.DesktopService.Framework;

namespace Dratavo.Radium.DesktopService.Features.Mods.Events
{
    public class GameDetectionProgressChangedEventArgs : DesktopPubSubArgs
    {
        public string currentVolumeLabel { get; set; }

        public int currentVolumeIndex { get; set; }

        public int totalVolumeCount { get; set; }

        public int progress { get; set; }

        public string rootFolder { get; set; }

        public string currentFolder { get; set; }
    }
}
