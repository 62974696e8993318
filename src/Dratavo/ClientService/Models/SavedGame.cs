/*
 * Models cloud-backed saved games. A SavedGame holds a list of SavedGameRevision entries, and each
 * entry records the computer, size, fingerprint, status and download URL of one stored copy.
 * DefaultRevisionID refers to one revision by ID. SavedGameConstraints holds limits on how many
 * saved games and revisions are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.ClientService.Models
{
    /* Cloud Backup */
    public class SavedGame
    {
        #region Properties

        public Int32 ID { get; set; }
        public Int32 UserID { get; set; }
        public Int32 GameID { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public String FileName { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
        public ESavedGameStatus Status { get; set; }
        public Int32 DefaultRevisionID { get; set; }

        public List<SavedGameRevision> SavedGameRevisions { get; set; }
        /// <summary>
        /// TotalSize sums FileSize over every revision, Deleted ones included, and gives 0 for a
        /// null or empty list; revisions of 100 and 250 give 350.
        /// </summary>
        public long TotalSize { get { return this.SavedGameRevisions != null ? this.SavedGameRevisions.Sum((p) => p.FileSize) : 0; } }
        #endregion
        
    }

    public class SavedGameConstraints
    {
        #region Properties

        public Int32 MaxSavedGameCount { get; set; }

        public Int32 MaxRevionCount { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// The parameterless constructor leaves both limits at 0.
        /// </summary>
        public SavedGameConstraints() { }
        public SavedGameConstraints(int maxSavedGames, int maxRevisions)
        {
            this.MaxSavedGameCount = maxSavedGames;
            this.MaxRevionCount = maxRevisions;
        }

        #endregion
    }

    /* Cloud Backup */
    public enum ESavedGameStatus
    {
        /// <summary>
        /// Private is 1 and Public is 2, listed out of numeric order; an unset status is 0 and
        /// matches neither.
        /// </summary>
        Public = 0x02,
        Private = 0x01
    }

    public class SavedGameRevision
    {
        #region Properties

        public Int32 ID { get; set; }
        public Int32 SavedGameID { get; set; }
        public String ComputerName { get; set; }
        public Int64 FileSize { get; set; }
        public DateTime DateCreated { get; set; }
        public Int64 Fingerprint { get; set; }
        public SavedGameRevisionStatus Status { get; set; }
        public String DownloadUrl { get; set; }

        #endregion
    }

    public enum SavedGameRevisionStatus
    {
        Active = 1,
        Deleted = 2
    }
}
