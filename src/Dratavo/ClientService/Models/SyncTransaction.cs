/*
 * A serializable record of one change to a sync group: whether an addon file is installed, deleted
 * or updated, and which addon and file IDs it concerns.
 */
using System.Runtime.Serialization;


namespace Dratavo.ClientService.Models {
	[DataContract]
	public class SyncTransaction {
		[DataMember]
		public SyncTransactionType Type { get; set; }

		[DataMember]
		public int AddonID { get; set; }

		[DataMember]
		public int FileID { get; set; }

		/// <summary>
		/// No parameterless constructor is declared, so code must supply all three values.
		/// </summary>
		public SyncTransaction( SyncTransactionType type, int addonID, int fileID ) {
			Type = type;
			AddonID = addonID;
			FileID = fileID;
		}
	}
}
