/*
 * Counts one game's usage in the client for transfer by DataContract serialization. The counts
 * cover selections, info link clicks, play clicks, and saves, instances, snapshots and columns,
 * plus the names of the tabs used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.ClientService.Models
{
    [Serializable, DataContract]
    public class GameMetric
    {
        [DataMember]
        public int GameId { get; set; }
        [DataMember]
        public int TimesSelected { get; set; }
        [DataMember]
        public int InfoClickWebsite { get; set; }
        [DataMember]
        public int InfoClickChangeLog { get; set; }
        [DataMember]
        public int InfoClickDescription { get; set; }
        [DataMember]
        public int InfoClickDonate { get; set; }
        [DataMember]
        public int PlayButtonClick { get; set; }
        [DataMember]
        public int LocalSavesCount { get; set; }
        [DataMember]
        public int InstanceCount { get; set; }
        [DataMember]
        public List<string> TabsUsed
        {
            get { return _tabsUsed; }
            set { _tabsUsed = value; }
        }
        [DataMember]
        public int SnapshotCount { get; set; }
        [DataMember]
        public int ColumnCount { get; set; }


        /// <summary>
        /// The initializer makes TabsUsed an empty list on a constructed object.
        /// DataContractSerializer skips constructors and field initializers, so a deserialized
        /// instance missing this member holds null.
        /// </summary>
        private List<string> _tabsUsed = new List<string>();
    }
}
