/*
 * How one project file relates to another, such as a dependency, an embedded library or an
 * incompatibility.
 */
namespace Dratavo.Domain.Mods.Files
{
    public enum ProjectFileRelationType
    {
	    EmbeddedLibrary = 1,
	    OptionalDependency = 2,
	    RequiredDependency = 3,
	    Tool = 4,
	    Incompatible = 5,
	    Include = 6
    }
}
