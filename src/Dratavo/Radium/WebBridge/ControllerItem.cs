/*
 * Holds one registered controller instance, its path and its routes, keyed by relative path plus
 * HTTP method so that one path can have both GET and POST.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Radium.WebBridge
{
    public class ControllerItem
    {
        public string Path { get; set; }
        public ApiController Controller { get; set; }
        public Dictionary<Tuple<string, HttpMethod>, RouteItem> Routes { get; set; }
    }
}
