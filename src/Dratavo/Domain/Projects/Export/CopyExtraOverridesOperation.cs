/*
 * Holds the source path, target path and projects for one copy of extra override files, passed
 * unchanged to a game-specific copier.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Projects.Export
{
	public class CopyExtraOverridesOperation
	{
		public string SourcePath { get; private set; }
		public string TargetPath { get; private set; }
		public IEnumerable<ProjectInstance> Projects { get; private set; }

		/// <summary>
		/// Stores the arguments as given; private setters keep them fixed afterwards.
		/// </summary>
		public CopyExtraOverridesOperation(string sourcePath, string targetPath, IEnumerable<ProjectInstance> projects)
		{
			SourcePath = sourcePath;
			TargetPath = targetPath;
			Projects = projects;
		}
	}
}
