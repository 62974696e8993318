namespace Dratavo.Domain.ModSync
{
    public class SyncedAddon
    {
        /// <summary>
        /// Private parameterless constructor; code outside the class can only use it through
        /// reflection.
        /// </summary>
        private SyncedAddon()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SyncedAddon class.
        /// </summary>
        public SyncedAddon(int modID, int fileID)
        {
            this.AddonId = modID;
            this.FileId = fileID;
        }

        /// <summary>
        /// Gets the mod id of the addon to be synced.
        /// </summary>
        public int AddonId { get; private set; }

        /// <summary>
        /// Gets the file id of the addon to be synced.
        /// </summary>
        public int FileId { get; private set; }
    }
}
