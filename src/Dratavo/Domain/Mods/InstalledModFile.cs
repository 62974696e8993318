/*
 * Immutable record of an installed file: its mod id, file id, file name and hash string. The
 * properties are get-only, so values can be set only in the constructor.
 */
using Dratavo.Domain.Mods.Files;

namespace Dratavo.Domain.Mods
{
    public class InstalledModFile
    {
        public int ModId { get; }

        public int FileId { get; }

        public string FileName { get; }

        public string Hash { get; }

        public InstalledModFile(int modId, int fileId, string fileName, string hash)
        {
            ModId = modId;
            FileId = fileId;
            FileName = fileName;
            Hash = hash;
        }
    }
}
