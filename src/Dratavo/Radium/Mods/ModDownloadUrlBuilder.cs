/*
 * Adds the api-key query parameter, set to CfCore.Ak, to a download URL when it is not already
 * there, keeps the rest of the query, and returns the result as a Uri.
 */
using Dratavo.Common.Url;
using System;
using Dratavo.Radium.Settings.System;

namespace Dratavo.Radium.Mods
{
    internal static class ModDownloadUrlBuilder
    {
        private const string kApiKeyParamName = "api-key";

        public static Uri Build(string url)
        {
            var builder = new UriBuilder(url);

            var query = new UrlEncodingParser(builder.Query);
            if (query?.Get(kApiKeyParamName) == null)
            {
                query[kApiKeyParamName] = CfCore.Ak;
            }
            builder.Query = query.ToString();

            return builder.Uri;
        }
    }
}
