/*
 * Reports a user by numeric ID, with a reason, a free-text description and the reporting user's
 * client platform.
 */
namespace Dratavo.ClientService.Models
{
    public class UserAbuseReportRequest
    {
        public int ReportedUserID { get; set; }
        public UserAbuseReportReason Reason { get; set; }
        public string ReportDescription { get; set; }
        public ClientPlatform ReportingUserPlatform { get; set; }
    }
}
