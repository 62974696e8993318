/*
 * Prepared install data: instance id and path, project and file ids, a vanilla flag, plus title,
 * author, thumbnail url and file name.
 */
namespace Dratavo.Domain.Modpacks
{
    public class McInstallPrepareResult
    {
        public string InstanceId { get; set; }
        public string InstallPath { get; set; }
        public int ProjectId { get; set; }
        public int FileId { get; set; }
        public bool IsVanilla { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string ThumbnailUrl { get; set; }
        public string FileName { get; set; }
    }
}
