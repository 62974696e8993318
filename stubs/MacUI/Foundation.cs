// Stand-in for the macOS UI framework's Foundation (a host program that is not here): only the
// members that Dratavo.Radium.Mac calls.
using System;

namespace Foundation
{
    public class NSObject
    {
    }

    public class NSProcessInfo
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        /// <summary>
        /// The framework's "Version X.Y.Z (Build ...)" form, built from this machine's OS version.
        /// </summary>
        public string OperatingSystemVersionString
        {
            get
            {
                Version v = Environment.OSVersion.Version;
                return string.Format("Version {0}.{1:00}.{2} (Build 0)", v.Major, v.Minor, Math.Max(v.Build, 0));
            }
        }
    }

    public class NSUrl
    {
        private readonly Uri _uri;

        public NSUrl(string urlString)
        {
            _uri = new Uri(urlString);
        }

        public static implicit operator NSUrl(Uri uri)
        {
            return uri == null ? null : new NSUrl(uri.AbsoluteUri);
        }

        public static implicit operator Uri(NSUrl url)
        {
            return url == null ? null : url._uri;
        }
    }

    public class NSUrlRequest
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; }
    }
}
