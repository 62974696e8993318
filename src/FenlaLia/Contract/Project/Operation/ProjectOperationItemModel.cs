/*
 * Records one project operation as an immutable item: the game, project and file it targets, its
 * status, display title, author and thumbnail, the target instance, whether it can be retried, and
 * when it was created. The constructor sets every property once, and each setter is private.
 */
using FenlaLia.Contract.Project;
using Newtonsoft.Json;
using System;

namespace FenlaLia.Contract.Project.Operation
{
    #region Project Operation Item Model ==============
    public class ProjectOperationItemModel
    {
        public string OperationId { get; private set; }

        public int GameId { get; private set; }

        public ProjectOperationStatusType Status { get; private set; }

        public int ProjectId { get; private set; }

        public int FileId { get; private set; }

        public string Title { get; private set; }

        public string Author { get; private set; }

        public string ThumbnailUrl { get; private set; }
		
		public DateTime CreationDate { get; private set; }

        public string InstanceId { get; private set; }

        /// <summary>
        /// Taken as given from the caller; nothing here derives it from Status.
        /// </summary>
        public bool CanRetry { get; private set; }

        public ProjectType ProjectType { get; private set; }

        public ProjectOperationType OperationType { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// Only fileName is optional and defaults to null; creationDate is required but comes last
        /// among the required arguments, after the operation type.
        /// </summary>
        public ProjectOperationItemModel(string operationId, int gameId, int projectId, int fileId, 
		string title, ProjectOperationStatusType status, string author, string thumbnailUrl, 
		string instanceId, bool canRetry, ProjectType projectType, ProjectOperationType operationType,
        DateTime creationDate, string fileName = null) 
        {
            OperationId = operationId;
            GameId = gameId;
            ProjectId = projectId;
            FileId = fileId;
            Title = title;
            Status = status;
            Author = author;
            ThumbnailUrl = thumbnailUrl;
            InstanceId = instanceId;
            CanRetry = canRetry;
            ProjectType = projectType;
            OperationType = operationType;
            FileName = fileName;
			CreationDate = creationDate;
        }
    }
    #endregion //=====================================
}
