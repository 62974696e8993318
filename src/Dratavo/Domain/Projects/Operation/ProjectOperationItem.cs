/*
 * Mutable record of a project operation for tracking. It holds ids, status, title, author,
 * thumbnail, instance id, project type, file name, a retry flag and the operation type, and every
 * property has a public setter.
 */
using System;
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Projects.Operation
{
   public class ProjectOperationItem
   {
      public string OperationId { get; set; }
      public int GameId { get; set; }
      public ProjectOperationStatus Status { get; set; }
      public int ProjectId { get; set; }
      public int FileId { get; set; }
      public string Title { get; set; }
      public string Author { get; set; }
      public string ThumbnailUrl { get; set; }
      /// <summary>
      /// The constructor does not take this value, so it holds default(DateTime) until a caller
      /// assigns it.
      /// </summary>
      public DateTime CreationDate { get; set; }
      public string InstanceId { get; set; }
      public string FileName { get; set; }
      public ProjectType ProjectType { get; set; }
      public bool CanRetry { get; set; }
      public ProjectOperationType OperationType { get; set; }

      /// <summary>
      /// Optional parameters default to no file name, no retry and
      /// ProjectOperationType.Unspecified. Note that status comes after title in the parameter
      /// list, not next to the ids.
      /// </summary>
      public ProjectOperationItem(string operationId, int gameId, int projectId, int fileId, string title, ProjectOperationStatus status, 
                                     string author, string thumbnailUrl, string instanceId, ProjectType projectType, 
                                     string fileName = null, bool canRetry = false, 
                                     ProjectOperationType operationType = ProjectOperationType.Unspecified)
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
         ProjectType = projectType;
         FileName = fileName;
         CanRetry = canRetry;
         OperationType = operationType;

      }



   }
}
