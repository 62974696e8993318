/*
 * Flat record of one operation on a project file, linked by ids to a game, project, file and
 * instance, with no logic or validation of its own.
 */
using System;

namespace Dratavo.Db.Models {
    public class ProjectOperationDatabaseModel {

        public string OperationId { get; set; }

        public int GameId { get; set; }

        public int ProjectId { get; set; }

        public int FileId { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Kept as a plain integer code, as ProjectType and OperationType are.
        /// </summary>
        public int Status { get; set; }

        public string Author { get; set; }

        public string ThumbnailUrl { get; set; }

        public string InstanceId { get; set; }

        public string FileName { get; set; }

        public int ProjectType { get; set; }

        public DateTime CreationDate { get; set; }

        public bool CanRetry { get; set; }

        public int OperationType { get; set; }
    }
}
