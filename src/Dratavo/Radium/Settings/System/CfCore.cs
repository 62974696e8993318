/*
 * Holds the value sent as the x-api-key header. AkHeaders builds a new header collection around it
 * on every call.
 */
using System.Net;

namespace Dratavo.Radium.Settings.System
{
    public static class CfCore
    {
        public static string Ak = "<#CFCORE_TEMPLATE_PARAM#>";

        public static WebHeaderCollection AkHeaders()
        {
            return new WebHeaderCollection
            {
                {"x-api-key", Ak}
            };
        }
    }
}
