/*
 * Holds addon preferences as a Json.NET opt-in object, so only members marked JsonProperty are
 * read or written. Setters go through the inherited SetField. The update interval lives in one
 * TimeSpan field that is exposed three ways: UpdateFrequency, UpdateFrequencySeconds, and the
 * string-valued JsonUpdateFrequency used for storage. The download limit depends on premium status
 * at read time, and ValidateSettings resets intervals that are too short.
 */
using System;
using Newtonsoft.Json;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Settings;

namespace Dratavo.Radium.Addons
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AddonSettings : BaseSettings<AddonSettings>
    {
        private bool _isCompactModeEnabled;
        private bool _isCollapsedHeaderEnabled;
        /// <summary>
        /// The default of 1 matches the value the getter forces for non-premium users.
        /// </summary>
        private int _maxSimultaneousDownloads = 1;

        /// <summary>
        /// Under opt-in serialization this field is never written directly; JsonUpdateFrequency
        /// persists it as a string, defaulting to one hour.
        /// </summary>
        [JsonIgnore]
        private TimeSpan _updateFrequency = TimeSpan.FromHours(1);
        private bool _wowdbSyncEnabled;
        private long _wowdbSyncFingerprint;
        private DateTime _wowdbSyncTimestamp;
        private int _quickSavesMax;
        private bool _hasSeenUpdateAllPremiumUpsell;
        private V5MigrationStatus _v5MigrationStatus;

        [JsonProperty(PropertyName = "quickSavesMax")]
        public int QuickSavesMax
        {
            get { return this._quickSavesMax; }
            set { this.SetField(ref this._quickSavesMax, value); }
        }

        [JsonProperty(PropertyName = "maxSimultaneousDownloads")]
        public int MaxSimultaneousDownloads
        {
            get
            {
                // Non-premium users always read 1 whatever is stored, and since Json.NET
                // serializes through this getter, saving while not premium writes 1.
                if (!ServiceProxy.Instance.IsPremium)
                {
                    return 1;
                }
                return this._maxSimultaneousDownloads;
            }
            set
            {
                // The thread limit is pushed to PremiumManager only when SetField returns true,
                // and it uses the raw value even if the user is not premium.
                if (this.SetField(ref this._maxSimultaneousDownloads, value))
                {
                    PremiumManager.Instance.UpdatePremiumAddonThreadLimit(value);
                }
            }
        }

        [JsonIgnore]
        public int UpdateFrequencySeconds
        {
            // The int cast truncates fractional seconds, so 90.7 seconds reads as 90.
            get { return (int)UpdateFrequency.TotalSeconds; }
            set
            {
                // Goes through the UpdateFrequency setter, so 5400 becomes 01:30:00.
                UpdateFrequency = TimeSpan.FromSeconds(value);
                OnPropertyChanged("UpdateFrequency");
            }
        }

        [JsonIgnore]
        public TimeSpan UpdateFrequency
        {
            get { return _updateFrequency; }
            set { SetField(ref _updateFrequency, value); }
        }

        [JsonProperty(PropertyName = "updateFrequency")]
        public string JsonUpdateFrequency
        {
            // TimeSpan.ToString gives the constant format, so one hour is stored as 01:00:00,
            // which TimeSpan.Parse reads back.
            get { return _updateFrequency.ToString(); }
            set { 
                // Writes the field directly without SetField, so the change notification is raised
                // unconditionally; a malformed string makes TimeSpan.Parse throw FormatException.
                _updateFrequency = TimeSpan.Parse(value);
                OnPropertyChanged("UpdateFrequency");
            }
        }

        [JsonProperty(PropertyName = "isCompactModeEnabled")]
        public bool IsCompactModeEnabled
        {
            get { return _isCompactModeEnabled; }
            set { SetField(ref _isCompactModeEnabled, value); }
        }

        [JsonProperty(PropertyName = "isCollapsedHeaderEnabled")]
        public bool IsCollapsedHeaderEnabled
        {
            get { return _isCollapsedHeaderEnabled; }
            set { SetField(ref _isCollapsedHeaderEnabled, value); }
        }

        [JsonProperty(PropertyName = "hasSeenUpdateAllPremiumUpsell")]
        public bool HasSeenUpdateAllPremiumUpsell
        {
            get { return _hasSeenUpdateAllPremiumUpsell; }
            set { SetField(ref _hasSeenUpdateAllPremiumUpsell, value); }
        }

        [JsonProperty(PropertyName = "wowdbSyncEnabled")]
        public bool WowdbSyncEnabled
        {
            get { return _wowdbSyncEnabled; }
            set { SetField(ref _wowdbSyncEnabled, value); }
        }

        /// <summary>
        /// These two JSON keys start with an uppercase letter unlike the rest; renaming them would
        /// leave values saved under the old keys unread.
        /// </summary>
        [JsonProperty(PropertyName = "WowdbSyncFingerprint")]
        public long WowdbSyncFingerprint
        {
            get { return _wowdbSyncFingerprint; }
            set { SetField(ref _wowdbSyncFingerprint, value); }
        }

        [JsonProperty(PropertyName = "WowdbSyncTimestamp")]
        public DateTime WowdbSyncTimestamp
        {
            get { return _wowdbSyncTimestamp; }
            set { SetField(ref _wowdbSyncTimestamp, value); }
        }

        [JsonProperty("v5MigrationStatus")]
        public V5MigrationStatus V5MigrationStatus
        {
            get { return _v5MigrationStatus; }
            set { SetField(ref _v5MigrationStatus, value); }
        }

        public void ValidateSettings()
        {
            // Intervals under 15 minutes, such as 600 seconds, reset to one hour; exactly 900
            // seconds is kept.
            if (UpdateFrequency < TimeSpan.FromSeconds(900)) //15 minutes
                UpdateFrequency = new TimeSpan(1, 0, 0); //1 hour
        }
    }
}
