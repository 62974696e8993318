/*
 * Returns a UserAbuseReportRequestStatus, whose zero default is Error.
 */
namespace Dratavo.ClientService.Models
{
    public class UserAbuseReportResponse
    {
        public UserAbuseReportRequestStatus Status { get; set; }
    }
}
