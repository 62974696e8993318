/*
 * Identifies one file of one mod by their two ids, both read-only after construction.
 */
namespace Dratavo.Domain.Mods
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
