/*
 * Returns the outcome of a bug report submission as a BugReportStatus value.
 */
namespace Dratavo.ClientService.Models
{
    public class BugReportResponse
    {
        public BugReportStatus Status { get; set; }
    }
}
