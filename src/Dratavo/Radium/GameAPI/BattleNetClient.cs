namespace Dratavo.Radium.GameAPI
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;
    using Dratavo.Logging;

    /// <summary>
    /// The battle net client.
    /// </summary>
    public class BattleNetClient
    {
        #region Fields

        /// <summary>
        /// The regions.
        /// </summary>
        private static readonly Dictionary<string, BattleNetClientRegion> Regions = new Dictionary<string, BattleNetClientRegion>
        {
            { "us", new BattleNetClientRegion("us") },
            { "eu", new BattleNetClientRegion("eu") },
            { "kr", new BattleNetClientRegion("kr") },
            { "tw", new BattleNetClientRegion("tw") },
            { "cn", new BattleNetClientRegion("cn", "www.battlenet.com.cn", "api.battlenet.com.cn") },
        };

        /// <summary>
        /// The region.
        /// </summary>
        private readonly BattleNetClientRegion region;
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="BattleNetClient"/> class.
        /// </summary>
        /// <param name="region">The region.</param>
        public BattleNetClient(string region)
        {
            // A null region defaults to "us", and lookup is case-insensitive because the keys are
            // lowercase.
            region = (region ?? "us").ToLowerInvariant();

            if (!Regions.ContainsKey(region))
            {
                // Unknown regions fall back to "us" instead of failing, so this.region is always a
                // valid entry.
                region = "us";
            }

            this.region = Regions[region];
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the region code.
        /// </summary>
        public string RegionCode
        {
            get
            {
                return this.region.RegionCode;
            }
        }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        public string Domain
        {
            get
            {
                return this.region.Domain;
            }
        }

        /// <summary>
        /// Gets the API domain.
        /// </summary>
        public string ApiDomain
        {
            get
            {
                return this.region.ApiDomain;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The get web data.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <returns>The web data.</returns>
        protected string GetWebData(string url)
        {
            try
            {
                // A new WebClient is created and disposed for each call, so nothing is shared
                // between concurrent callers.
                using (var client = new WebClient())
                {
                    var bits = client.DownloadData(url);
                    // The body is always decoded as UTF-8, regardless of any charset the response
                    // declares.
                    return bits != null ? Encoding.UTF8.GetString(bits) : null;
                }
            }
            catch (WebException webEx)
            {
                var httpResponse = webEx.Response as HttpWebResponse;

                // A 404 is expected for unknown characters and is not logged; other HTTP errors
                // and connection failures are logged.
                if (httpResponse == null || httpResponse.StatusCode != HttpStatusCode.NotFound)
                {
                    Logger.Error(webEx);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            // Every failure path returns null, so callers must treat null as "no data".
            return null;
        }
        #endregion

        /// <summary>
        /// The battle net client region.
        /// </summary>
        private struct BattleNetClientRegion
        {
            /// <summary>
            /// The api domain.
            /// </summary>
            public readonly string ApiDomain;

            /// <summary>
            /// The domain.
            /// </summary>
            public readonly string Domain;

            /// <summary>
            /// The region code.
            /// </summary>
            public readonly string RegionCode;
            
            /// <summary>
            /// Initializes a new instance of the <see cref="BattleNetClientRegion"/> struct.
            /// </summary>
            /// <param name="regionCode">The region code.</param>
            public BattleNetClientRegion(string regionCode)
            {
                this.RegionCode = regionCode;
                // For example, "kr" gives "kr.battle.net" and "kr.api.battle.net".
                this.Domain = string.Format("{0}.battle.net", regionCode);
                this.ApiDomain = string.Format("{0}.api.battle.net", regionCode);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="BattleNetClientRegion"/> struct.
            /// </summary>
            /// <param name="regionCode">The region code.</param>
            /// <param name="domain">The domain.</param>
            /// <param name="apiDomain">The API domain.</param>
            public BattleNetClientRegion(string regionCode, string domain, string apiDomain)
            {
                // This constructor serves regions whose hosts do not follow the
                // "{code}.battle.net" pattern.
                this.RegionCode = regionCode;
                this.Domain = domain;
                this.ApiDomain = apiDomain;
            }
        }
    }
}
