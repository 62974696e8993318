/*
 * Supplies baseline answers for IGameSpecifications. Every member is virtual, so a derived game
 * class overrides only the answers that differ from these defaults.
 */
using System;
using Dratavo.Domain.Games;
using Dratavo.Domain.Games.Specifications;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Games.Core.Specifications
{
    public class DefaultGameSpecifications : IGameSpecifications
    {
	    public virtual bool ShouldFingerprintEmptyFiles => true;

	    /// <summary>
	    /// Reading this throws, so code that uses the defaults directly must not ask for it and a
	    /// subclass has to override it.
	    /// </summary>
	    public virtual string DefaultContentFolderName => throw new NotImplementedException();

	    public virtual bool ShouldAllowAnyDependencyFile => true;

	    public virtual bool ShouldFailOnMissingDependency => true;

	    public virtual bool SupportsDeltaDiffs => false;

	    public virtual CorruptionCheckMethod CorruptionCheckMethod => CorruptionCheckMethod.ZipArchvie;

	    public virtual bool SupportsBrowseByFile => false;

	    /// <summary>
	    /// Starts as an empty array rather than null, so callers can iterate it without a null
	    /// check.
	    /// </summary>
	    public virtual int[] ExcludedModifiedCheckSectionIds { get; set; } = Array.Empty<int>();

	    /// <summary>
	    /// Both arguments are ignored, so every module is checked.
	    /// </summary>
	    public virtual bool ShouldCheckModuleForModification(CategorySection section, ModFileModule module)
	    {
		    return true;
	    }
    }
}
