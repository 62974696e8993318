/*
 * Posts an error report contract to the "error-report" path of the host given at construction, and
 * routes body serialization through Serializer via the SerializeObject override.
 */
using Dratavo.ServiceClients;
using Dratavo.Radium.DesktopService.Framework;
using Twitch.Sentinel.Web.Contracts;

namespace Dratavo.Radium.BugReporting
{
    public class SentinelService : BaseWebServiceClient
    {
        public SentinelService(string url) : base(url) { }

        public ServiceResponse SubmitErrorReport(ErrorReportContract errorReport)
        {
            return base.Post("error-report", errorReport);
        }

        protected override string SerializeObject(object body)
        {
            return Serializer.SerializeObject(body);
        }
    }
}
