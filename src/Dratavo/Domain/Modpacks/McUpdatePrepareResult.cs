/*
 * Prepared update data: file and project ids, a vanilla flag, plus title, author, thumbnail url
 * and file name, with no instance id or path.
 */
namespace Dratavo.Domain.Modpacks
{
    public class McUpdatePrepareResult
    {
        public int FileId { get; set; }
        public int ProjectId { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string ThumbnailUrl { get; set; }
        public string FileName { get; set; }
        public bool IsVanilla { get; set; }
    }
}
