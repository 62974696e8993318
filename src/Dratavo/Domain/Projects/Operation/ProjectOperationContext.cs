/*
 * Describes one operation on a project file: ids for the operation, game, project and file, the
 * owning collection, and a display name, thumbnail and author. Identity and display values are
 * fixed at construction. OperationType, ProjectType and ProgressOnly have public setters, so they
 * can be changed later.
 */
using Dratavo.Domain.Collection;
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Projects.Operation
{
   public class ProjectOperationContext
   {
      public string OperationId { get; private set; }
      public ProjectCollection ProjectCollection { get; private set; }
      public int GameId { get; private set; }
      public int ProjectId { get; private set; }
      public int FileId { get; private set; }
      public ProjectOperationType OperationType { get; set; }
      public ProjectType ProjectType { get; set; }
      public string Name { get; private set; }
      public string ThumbnailUrl { get; private set; }
      public string AuthorName { get; private set; }
      /// <summary>
      /// The only settable flag that the constructor does not take, so it starts as false.
      /// </summary>
      public bool ProgressOnly { get; set; }

      public ProjectOperationContext(string operationId, ProjectCollection projectCollection, int gameId, int projectId, int fileId, ProjectOperationType operationType, ProjectType projectType, string name, string thumbnailUrl, string authorName)
      {
         OperationId = operationId;
         ProjectCollection = projectCollection;
         GameId = gameId;
         ProjectId = projectId;
         FileId = fileId;
         OperationType = operationType;
         ProjectType = projectType;
         Name = name;
         ThumbnailUrl = thumbnailUrl;
         AuthorName = authorName;
      }
   }
}
