/*
 * Detects YouTube video links in chat messages and fetches video details as JSON, caching each
 * result by URL. HasMatch and GetMatch share one compiled regular expression; GetMatch hands
 * callers the Match so they can read the videoID group. GetResponseAsync returns a cached
 * YouTubeVideo at once; otherwise it starts a background load that downloads, caches and then
 * passes the result to the callback together with the caller's control. YouTubeVideo is the
 * deserialization target, and the two closing subclasses bind the processor to a XAML viewer type
 * and an HTML chat entry type.
 */
using System;
using System.Text.RegularExpressions;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Chat;
using Dratavo.Radium.Networking;
using Newtonsoft.Json;

namespace Dratavo.Chat.Processors
{
    public class BaseYouTubeProcessor<TControl> : BaseChatProcessor<BaseYouTubeProcessor<TControl>, TControl>
    {
        /// <summary>
        /// Both URLs are format strings with a single {0} placeholder; this class never formats
        /// them itself.
        /// </summary>
        public const string ImageUrl = @"http://img.youtube.com/vi/{0}/hqdefault.jpg";
        public const string InfoUrl = @"http://www.youtube.com/oembed?url=http://www.youtube.com/watch?v={0}&format=json";

        private static readonly Regex RegularExpression =
            new Regex(@"(http[s]?://)(www\.)?youtu(be\.com.*[\?|&][v=]+(?<videoID>[0-9A-Za-z_-]*)|\.be/(?<videoID>[0-9A-Za-z_-]*))",
                      RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        public BaseYouTubeProcessor()
            : base()
        {
            // The YouTube domain is added to the shared avatar whitelist each time a processor is
            // constructed.
            ServiceConstants.AvatarWhitelist.Add(".youtube.com");
        }

        protected override bool IsDeferred => true;

        protected override bool HasMatch(string message)
        {
            return RegularExpression.IsMatch(message);
        }

        public static Match GetMatch(string message)
        {
            return RegularExpression.Match(message);
        }

        /// <summary>
        /// Returns the cached video when one exists; otherwise it returns null, and the result
        /// arrives later only through the callback. That callback may receive null, because
        /// GetResponse turns any failure into default.
        /// </summary>
        public static YouTubeVideo GetResponseAsync(string url, Action<YouTubeVideo, object> callback, object control)
        {
            // Is it cached? If so, return it immediately
            if (ChatProcessorCache.GetCachedResponse(url) != null)
            {
                return (YouTubeVideo)ChatProcessorCache.GetCachedResponse(url);
            }
            
            // Otherwise start load thread
            TaskEx.TryRun(() =>
            {
                // Cache response and run callback
                var response = GetResponse<YouTubeVideo>(url);
                ChatProcessorCache.CacheResponse(url, response);
                if (callback != null)
                {
                    // The control is passed through unchanged, so the callback knows which UI
                    // element requested this URL.
                    callback(response, control);
                }
            });

            return null;
        }

        /// <summary>
        /// Downloads the URL and deserializes the body as JSON into T; any exception is swallowed,
        /// so for reference types such as YouTubeVideo the caller gets null.
        /// </summary>
        private static T GetResponse<T>(string url)
        {
            using (var client = HttpHelper.GetWebClient(15))
            {
                // Load reponse as string and attempt to construct type from it
                try
                {
                    var dataBytes = client.DownloadData(url);
                    // The bytes are decoded as UTF-8.
                    var dataString = System.Text.Encoding.UTF8.GetString(dataBytes);
                    var instance = JsonConvert.DeserializeObject<T>(dataString);
                    return instance;
                }
                catch
                {
                }
            }

            // Return default if anything didn't go as planned
            return default(T);
        }
    }

    /// <summary>
    /// Concrete processors that differ only in the control type they render into.
    /// </summary>
    public class XamlYouTubeProcessor : BaseYouTubeProcessor<Radium.Chat.Processors.YouTube.IYouTubeViewer> { }
    public class HtmlYouTubeProcessor : BaseYouTubeProcessor<Radium.Chat.HtmlChatEntry> { }

    /// <summary>
    /// JsonProperty maps the snake_case JSON keys onto these properties; keys absent from the
    /// response leave their property null.
    /// </summary>
    public class YouTubeVideo
    {
        [JsonProperty(PropertyName = @"provider_name")]
        public string Provider { get; set; }

        [JsonProperty(PropertyName = @"provider_url")]
        public string ProviderUrl { get; set; }

        [JsonProperty(PropertyName = @"title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = @"author_name")]
        public string Author { get; set; }

        [JsonProperty(PropertyName = @"version")]
        public string Version { get; set; }
    }
}
