/*
 * Pairs a route's reflected method with the content type its responses get.
 */
using System.Reflection;

namespace Dratavo.Radium.WebBridge
{
    public class RouteItem
    {
        public MethodInfo MethodInfo { get; set; }
        public string ContentType { get; set; }
    }
}
