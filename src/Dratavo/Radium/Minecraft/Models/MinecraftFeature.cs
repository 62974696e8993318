/*
 * Holds the content of a feature view and loads it from web endpoints: news items, navigation
 * links, a banner image URL and display indices for featured add-ons. RefreshContent starts four
 * downloads, each either asynchronous with a completion handler or synchronous. Each download
 * feeds a Parse method that refills the matching field. Nothing loads while SiteId is 0. The
 * collections and the index map are created once and refilled in place, so references handed out
 * earlier see later refreshes. ImageUrl and FeatureIconUrl raise change notifications, while
 * SiteId, DefaultCategory and EmptyNewsUrl do not.
 */
namespace Dratavo.Radium.Minecraft.Models {
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Collections.Generic;
    using Dratavo.AddOns;
    using System.Linq;
    using Dratavo.Logging;
    using Dratavo.Common.Base;
    using Dratavo.Common.Extensions;
    using Dratavo.Radium.Collections;
    using Dratavo.Radium.Desktop.Models.Addons;
    using Newtonsoft.Json;

    public class MinecraftFeature : BaseClass {
        
        /// <summary>
        /// Exposed only as IEnumerable through NewsItems. It is cleared and refilled by
        /// ParseNewsFeedResult, never replaced.
        /// </summary>
        private readonly ItemObservableCollection<MinecraftFeatureNewsItem> _newsItems;

        private readonly ItemObservableCollection<MinecraftFeatureNavigationItem> _linkItems;

        /// <summary>
        /// Maps add-on ID to display index. DisplayIndexItems returns this same instance, so
        /// callers see each refill in place.
        /// </summary>
        private readonly Dictionary<int, int> _displayIndexItems;

        private string _imageUrl;

        private string _featureIconUrl;

        private int _siteId;

        private Dratavo.AddOns.Category _defaultCategory;

        private string _emptyNewsUrl;

        public MinecraftFeature() {
            this._newsItems = new ItemObservableCollection<MinecraftFeatureNewsItem>();
            this._linkItems = new ItemObservableCollection<MinecraftFeatureNavigationItem>();
            this._displayIndexItems = new Dictionary<int, int>();
        }

        public int SiteId {
            get {
                return this._siteId;
            }
            set {
                this._siteId = value;
            }
        }

        public Dratavo.AddOns.Category DefaultCategory {
            get {
                return this._defaultCategory;
            }
            set {
                this._defaultCategory = value;
            }
        }

        /// <summary>
        /// The setter raises a notification because the image result can arrive after binding, from
        /// the async image download.
        /// </summary>
        public string ImageUrl {
            get {
                return this._imageUrl;
            }
            set {
                this._imageUrl = value;
                this.OnPropertyChanged("ImageUrl");
            }
        }

        public IEnumerable<MinecraftFeatureNewsItem> NewsItems {
            get {
                return this._newsItems;
            }
        }

        public string EmptyNewsUrl {
            get {
                return this._emptyNewsUrl;
            }
            set {
                this._emptyNewsUrl = value;
            }
        }

        public IEnumerable<MinecraftFeatureNavigationItem> LinkItems {
            get {
                return this._linkItems;
            }
        }

        public Dictionary<int, int> DisplayIndexItems {
            get {
                return this._displayIndexItems;
            }
        }

        public string FeatureIconUrl {
            get {
                return this._featureIconUrl;
            }
            set {
                this._featureIconUrl = value;
                this.OnPropertyChanged("FeatureIconUrl");
            }
        }

        /// <summary>
        /// In synchronous mode the four steps share one try. A failure in any step is logged, and
        /// the steps after it are skipped. In async mode each completion handler catches its own
        /// errors.
        /// </summary>
        public void RefreshContent(bool isAsync = true) {
            try {
                // A SiteId of 0 means no downloads start and all content keeps its current values.
                if ((this.SiteId != 0)) {
                    using (WebClient client = new WebClient()) {
                        Uri newsUri = new Uri("http://dratavo-core-service.garrevik.net/site/{0}/news/{1}/json/all".FormatWith(this.SiteId, 15));
                        if (isAsync) {
                            client.DownloadStringCompleted += OnNewsFeedDownloadCompleted;
                            client.DownloadStringAsync(newsUri);
                        }
                        else {
                            this.ParseNewsFeedResult(client.DownloadString(newsUri));
                        }
                    }
                    using (WebClient client = new WebClient()) {
                        // Needs DefaultCategory to be set. A null category throws here, and the
                        // outer catch logs it.
                        Uri newsUri = new Uri("http://dratavo-core-service.garrevik.net/site/navigation/{0}/json".FormatWith(this.DefaultCategory.Id));
                        if (isAsync) {
                            client.DownloadStringCompleted += OnFeatureLinksDownloadCompleted;
                            client.DownloadStringAsync(newsUri);
                        }
                        else {
                            this.ParseFeatureLinksResult(client.DownloadString(newsUri));
                        }
                    }
                    using (WebClient client = new WebClient()) {
                        // Formats the site segment with the literal 7 rather than with SiteId.
                        Uri newsUri = new Uri("http://dratavo-core-service.garrevik.net/site/{0}/images/json".FormatWith(7));
                        if (isAsync) {
                            client.DownloadStringCompleted += OnFeatureImagesDownloadCompleted;
                            client.DownloadStringAsync(newsUri);
                        }
                        else {
                            this.ParseFeatureImagesResult(client.DownloadString(newsUri));
                        }
                    }
                    using (WebClient client = new WebClient()) {
                        // Requests the display indices of featured add-ons for the default
                        // category's ID. ParseFeatureDisplayIndexResult turns them into
                        // _displayIndexItems.
                        Uri newsUri = new Uri("http://addonservice-redirect.dratavo.com/api/v3/addon/featured/category/{0}/displayindex".FormatWith(this.DefaultCategory.Id));
                        if (isAsync) {
                            client.DownloadStringCompleted += OnFeatureDisplayIndexDownloadCompleted;
                            client.DownloadStringAsync(newsUri);
                        }
                        else {
                            this.ParseFeatureDisplayIndexResult(client.DownloadString(newsUri));
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error(ex, "Failed to load feature news feed");
            }
        }
        
        /// <summary>
        /// e.Result throws when the download failed or was cancelled. The catch logs that case, and
        /// the links stay as they were.
        /// </summary>
        private void OnFeatureLinksDownloadCompleted(object sender, DownloadStringCompletedEventArgs e) {
            try {
                this.ParseFeatureLinksResult(e.Result);
            }
            catch (Exception ex) {
                Logger.Error(ex, "Failed to process feature link results");
            }
        }
        
        /// <summary>
        /// Clears before deserializing, so an unparseable payload leaves the list empty rather than
        /// stale. Items are added in ascending DisplayIndex order.
        /// </summary>
        private void ParseFeatureLinksResult(string result) {
            this._linkItems.Clear();
            List<MinecraftFeatureNavigationItem> items = JsonConvert.DeserializeObject<List<MinecraftFeatureNavigationItem>>(result);
            this._linkItems.AddRange(items.OrderBy(li => li.DisplayIndex));
        }
        
        private void OnNewsFeedDownloadCompleted(object sender, DownloadStringCompletedEventArgs e) {
            try {
                this.ParseNewsFeedResult(e.Result);
            }
            catch (Exception ex) {
                Logger.Error(ex, "Failed to process feature news feed");
            }
        }
        
        /// <summary>
        /// A payload that deserializes to null returns after the clear, which leaves no news items.
        /// </summary>
        private void ParseNewsFeedResult(string result) {
            this._newsItems.Clear();
            MinecraftFeatureNewsItems newsResult = JsonConvert.DeserializeObject<MinecraftFeatureNewsItems>(result);
            if ((newsResult == null)) {
                return;
            }
            foreach (MinecraftFeatureNewsItem newsItem in newsResult.NewsItems) {
                // Wraps each body in a div element before the item is added.
                newsItem.Body = newsItem.Body.WrapHtmlTag("div clas=\"news-body\"");
                this._newsItems.Add(newsItem);
            }
        }
        
        private void OnFeatureImagesDownloadCompleted(object sender, DownloadStringCompletedEventArgs e) {
            try {
                this.ParseFeatureImagesResult(e.Result);
            }
            catch (Exception ex) {
                Logger.Error(ex, "Failed to process feature image links");
            }
        }
        
        /// <summary>
        /// Only the first image is used. An empty list leaves ImageUrl unchanged.
        /// </summary>
        private void ParseFeatureImagesResult(string result) {
            MinecraftFeatureImageItem imageResult = JsonConvert.DeserializeObject<MinecraftFeatureImages>(result).Images.FirstOrDefault();
            if ((imageResult != null)) {
                this.ImageUrl = imageResult.Url;
            }
        }
        
        private void OnFeatureDisplayIndexDownloadCompleted(object sender, DownloadStringCompletedEventArgs e) {
            try {
                this.ParseFeatureDisplayIndexResult(e.Result);
            }
            catch (Exception ex) {
                Logger.Error(ex, "Failed to process featured addons display index");
            }
        }
        
        /// <summary>
        /// Dictionary.Add throws on a duplicate ID. The entries added before it remain, and the
        /// async handler logs the error.
        /// </summary>
        private void ParseFeatureDisplayIndexResult(string result) {
            this._displayIndexItems.Clear();
            List<FeaturedDisplayIndexItem> indexResult = JsonConvert.DeserializeObject<List<FeaturedDisplayIndexItem>>(result);
            foreach (FeaturedDisplayIndexItem item in indexResult) {
                this._displayIndexItems.Add(item.ID, item.DisplayIndex);
            }
        }
    }
}
