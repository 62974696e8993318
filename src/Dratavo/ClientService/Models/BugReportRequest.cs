/*
 * Carries a bug report to the service as a single, already serialized JSON string.
 */
using System.Runtime.Serialization;

namespace Dratavo.ClientService.Models
{
    [DataContract]
    public class BugReportRequest
    {
        [DataMember]
        public string BugReportJson { get; set; }
    }
}
