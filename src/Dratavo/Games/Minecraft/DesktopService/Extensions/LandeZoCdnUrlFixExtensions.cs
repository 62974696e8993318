/*
 * Provides a string extension that rewrites text containing the outdated CDN host so that it names
 * the current host.
 */
using System;

namespace Dratavo.Games.Minecraft.DesktopService.Extensions {
    public static class LandeZoCdnUrlFixExtensions
    {
        /// <summary>
        /// The host is matched as a plain substring, so it is replaced wherever it appears in the
        /// text, not only in the host part of a URL.
        /// </summary>
        private static readonly string kBadDomain = "files.legacy-cdn.example";
        private static readonly string kGoodDomain = "files.current-cdn.example";

        /// <summary>
        /// Replaces the outdated CDN domain with the current one
        /// </summary>
        public static string FixBadCdnDomain(this string data)
        {
            return InternalFixBadCdnDomain(data);
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Otherwise every case-sensitive occurrence of
        /// kBadDomain becomes kGoodDomain, and any exception returns the original input.
        /// </summary>
        private static string InternalFixBadCdnDomain(string data)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return data;
                }

                var newData = data.Replace(kBadDomain, kGoodDomain);

                return newData;
            }
            catch (Exception)
            {
                return data;
            }
        }
    }
}
