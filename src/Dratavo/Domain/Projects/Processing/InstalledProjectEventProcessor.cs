/*
 * Applies two kinds of change to an installed project: a new latest file updates its LatestFileId,
 * and new project metadata is passed to its SetProject. Both methods throw ArgumentNullException
 * for a null argument before touching any state.
 */
using Dratavo.Domain.Projects.Files;
using System;

namespace Dratavo.Domain.Projects.Processing
{
	public class InstalledProjectEventProcessor : IInstalledProjectEventProcessor
	{
		#region Methods

		public void LatestFileChanged(InstalledProject installedProject, ProjectFile projectFile)
		{
			if (installedProject == null)
				throw new ArgumentNullException(nameof(installedProject));

			if (projectFile == null)
				throw new ArgumentNullException(nameof(projectFile));

			installedProject.LatestFileId = projectFile.Id;
		}

		public void ProjectMetadataChanged(InstalledProject installedProject, Project project)
		{
			if (installedProject == null)
				throw new ArgumentNullException(nameof(installedProject));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			installedProject.SetProject(project);
		}

		#endregion
	}
}
