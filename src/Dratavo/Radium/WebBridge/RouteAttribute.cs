/*
 * Marks a public instance method as a route. The path follows the controller path in the URL, the
 * method defaults to GET, and ContentType (JSON unless given) becomes the response content type.
 */
using System;

namespace Dratavo.Radium.WebBridge
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class RouteAttribute : Attribute
    {
        public string Path { get; set; }
        public HttpMethod Method { get; set; }
        public string ContentType { get; set; }

        public RouteAttribute(string path, HttpMethod method = HttpMethod.GET, string contentType = "application/json")
        {
            Path = path;
            Method = method;
            ContentType = contentType;
        }
    }
}
