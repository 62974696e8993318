/*
 * Bundles a project, the current file, the new file, an operation context and an optional parent
 * modpack id into one read-only argument object. Two Deconstruct overloads let callers unpack it
 * with tuple syntax.
 */
using Dratavo.Domain.Operation;

namespace Dratavo.Domain.Projects.Files
{
   public class FileQueryArgs
   {
      public Project Project { get; }

      public ProjectFile CurrentProjectFile { get; }
      public ProjectFile NewProjectFile { get; }
      public IOperationContext OperationContext { get; }
      public int? ParentModpackProjectId { get; }

      /// <summary>
      /// When parentModpack is omitted, ParentModpackProjectId stays null.
      /// </summary>
      public FileQueryArgs(Project project, ProjectFile currentProjectFile, ProjectFile newProjectFile, IOperationContext operationContext, int? parentModpack = null)
      {
         Project = project;
         CurrentProjectFile = currentProjectFile;
         NewProjectFile = newProjectFile;
         OperationContext = operationContext;
         ParentModpackProjectId = parentModpack;
      }

      /// <summary>
      /// Two-value form returns only the project and the new file, so `var (p, f) = args;` skips
      /// the current file.
      /// </summary>
      public void Deconstruct(out Project project, out ProjectFile newProjectFile)
      {
         project = Project;
         newProjectFile = NewProjectFile;
      }

      /// <summary>
      /// Three-value form puts the current file between the project and the new file. Neither
      /// overload returns the operation context or the parent id.
      /// </summary>
      public void Deconstruct(out Project project, out ProjectFile currentProjectFile, out ProjectFile newProjectFile)
      {
         project = Project;
         currentProjectFile = CurrentProjectFile;
         newProjectFile = NewProjectFile;
      }

   }
}
