/*
 * Immutable pair of a project id and a file id, set once through the constructor.
 */
namespace Dratavo.Domain.Projects
{
	public class ProjectVersion
	{
		#region Constructors

		public int ProjectId { get; private set; }
		public int FileId { get; private set; }

		public ProjectVersion(int projectId, int fileId)
		{
			ProjectId = projectId;
			FileId = fileId;
		}

		#endregion
	}
}
