/*
 * Immutable record that ties a mod id and a file id to a file name and a hash string. All four are
 * set once in the constructor.
 */
namespace Dratavo.Domain.Projects.Files
{
    public class InstalledModFile
    {
        #region Constructors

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

        #endregion
    }
}
