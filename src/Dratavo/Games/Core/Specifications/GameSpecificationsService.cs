/*
 * Holds a GameId with its IGameSpecifications and derives per-project packaging settings from the
 * project's PackageType. GetProjectSpecifications combines two private checks into one
 * ProjectSpecifications: whether to unzip, and whether to delete the target path before copying.
 */
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;

namespace Dratavo.Games.Core.Specifications
{
    public class GameSpecificationsService : IConcreteGameSpecificationsService
    {
	    public virtual GameId GameId { get; }
	    public virtual IGameSpecifications GameSpecifications { get; }

	    public GameSpecificationsService(GameId gameId, IGameSpecifications gameSpecifications)
	    {
		    this.GameId = gameId;
		    this.GameSpecifications = gameSpecifications;
	    }

	    public virtual ProjectSpecifications GetProjectSpecifications(Project project)
	    {
		    return new ProjectSpecifications(ShouldUnzip(project), ShouldDeleteTargetPathBeforeCopy(project));
	    }

	    private bool ShouldUnzip(Project project)
	    {
		    // CopyFile and NoCopyDirectory skip unzipping, and every other package type unzips.
		    if (project.PackageType == GameSectionPackageMapPackageType.CopyFile ||
		        project.PackageType == GameSectionPackageMapPackageType.NoCopyDirectory)
		    {
			    return false;
		    }
		    return true;
	    }

	    private bool ShouldDeleteTargetPathBeforeCopy(Project project)
	    {
		    // Only UnzipDirectory clears the target, so it yields (true, true), while CopyFile
		    // yields (false, false).
		    return project.PackageType == GameSectionPackageMapPackageType.UnzipDirectory;
	    }
    }
}
