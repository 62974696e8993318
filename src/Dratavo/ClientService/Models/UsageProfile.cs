/*
 * Reports a snapshot of how a client is used. It carries the client and OS versions, installed
 * addon IDs, window size and view toggles, default game, referral and country codes, rendering
 * options, the .NET version, the platform and a list of per-game GameMetric entries. UserID and
 * Timestamp have no DataMember, so the serialized data leaves them out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.ClientService.Models
{
    [DataContract]
    public class UsageProfile
    {
        #region Constructors

        public UsageProfile()
        {

        }

        #endregion

        #region Properties

        public Int32 UserID { get; set; }
        public DateTime Timestamp { get; set; }

        [DataMember]
        public String ClientVersion { get; set; }

        [DataMember]
        public String OperatingSystemVersion { get; set; }

        [DataMember]
        public String OperatingSystemPlatform { get; set; }

        [DataMember]
        public Int32[] InstalledAddons { get; set; }

        [DataMember]
        public Double MainWindowHeight { get; set; }

        [DataMember]
        public Double MainWindowWidth { get; set; }

        [DataMember]
        public Boolean ViewShowSidebar { get; set; }

        [DataMember]
        public Boolean ViewShowGameHeader { get; set; }

        [DataMember]
        public Boolean ViewShowToolbarLabel { get; set; }

        [DataMember]
        public Int32 DefaultGameID { get; set; }

        [DataMember]
        public String ReferralCode { get; set; }

        [DataMember]
        public List<GameMetric> GameMetrics { get { return _gameMetrics; } set { _gameMetrics = value; } }

        [DataMember]
        public Boolean RoundedCorners { get; set; }

        [DataMember]
        public Boolean SoftwareRendering { get; set; }

        /// <summary>
        /// DotNetVersion is a Single, so a version is sent as one float such as 4.5, and a third
        /// version part cannot be expressed.
        /// </summary>
        [DataMember]
        public Single DotNetVersion { get; set; }

        [DataMember]
        public String CountryCode { get; set; }

        [DataMember]
        public UsageProfilePlatform Platform { get; set; }
        #endregion

        /// <summary>
        /// Starts as an empty list, so GameMetrics is not null on a newly constructed instance.
        /// </summary>
        private List<GameMetric> _gameMetrics = new List<GameMetric>();
    }

    public enum UsageProfilePlatform
    {
        Windows = 0,
        Mac = 1,
        iOS = 2,
        Android = 3,
        WindowsPhone = 4
    }
}
