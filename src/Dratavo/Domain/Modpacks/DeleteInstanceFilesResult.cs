/*
 * Reports the deletion outcome as two independent flags, both false until set.
 */
namespace Dratavo.Domain.Modpacks
{
    public class DeleteInstanceFilesResult
    {
        public bool Deleted { get; set; }
        public bool StillExists { get; set; }
    }
}
