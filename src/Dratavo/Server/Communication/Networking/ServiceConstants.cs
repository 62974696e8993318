/*
 * Builds static-content URLs by appending a relative path to one fixed base URI, whose trailing
 * slash separates it from the path.
 */
using System;

namespace Dratavo.Server.Communication.Networking
{
    public static class ServiceConstants
    {
        public static Uri PrimaryStaticHost { get; }

        static ServiceConstants()
        {
            PrimaryStaticHost = new Uri("https://static.cdn.example/");
        }

        public static string GetStaticUrl(string url)
        {
            return PrimaryStaticHost + url;
        }
    }
}
