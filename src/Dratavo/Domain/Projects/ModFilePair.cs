/*
 * Read-only pair of a mod id and a file id, fixed at construction.
 */
namespace Dratavo.Domain.Projects
{
    public class ModFilePair
    {
        public int ModId { get; }

        public int FileId { get; }

        public ModFilePair(int modId, int fileId)
        {
            ModId = modId;
            FileId = fileId;
        }
    }
}
