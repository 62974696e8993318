/*
 * Pairs an attachment's file name with its full contents held in memory.
 */
namespace Dratavo.ClientService.Models
{
    public class BugReportAttachment
    {
        public string FileName { get; set; }
        public byte[] FileContents { get; set; }
    }
}
