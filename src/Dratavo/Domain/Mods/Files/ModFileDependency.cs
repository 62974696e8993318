/*
 * Records that a mod file relates to another project, by project id and relation kind; both values
 * are fixed once constructed.
 */
namespace Dratavo.Domain.Mods.Files
{
    public class ModFileDependency
    {
        public ModFileDependency(int modID, ProjectFileRelationType type)
        {
            AddonId = modID;
            Type = type;
        }

        private ModFileDependency()
        {

        }

        public int AddonId { get; private set; }

        public ProjectFileRelationType Type { get; private set; }
    }
}
