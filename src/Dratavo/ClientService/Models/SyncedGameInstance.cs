/*
 * A serializable game instance shared for sync. It holds the instance's identity and game, the
 * fingerprint, screen size and date of its last backup, and the computers and addons attached to
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace Dratavo.ClientService.Models {
	[DataContract]
	public class SyncedGameInstance : INotifyPropertyChanged {

		[DataMember]
		public int InstanceID { get; set; }

		[DataMember]
		public string InstanceName { get; set; }

		[DataMember]
		public long LastBackupFingerprint { get; set; }

		[DataMember]
		public long LastBackupScreenWidth { get; set; }

		[DataMember]
		public long LastBackupScreenHeight { get; set; }

		[DataMember]
		public DateTime LastBackupDate { get; set; }

		[DataMember]
		public int GameID { get; set; }

		[DataMember]
		public List<SyncedComputer> Computers { get; set; }

		[DataMember]
		public List<SyncedAddon> Addons { get; set; }

		#region INotifyPropertyChanged Members

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged( string name ) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		#endregion

		/// <summary>
		/// Both lists start empty, so new instances can be filled with Add without null checks.
		/// DataContractSerializer does not run constructors, so on a deserialized object the lists
		/// hold only what the data supplied.
		/// </summary>
		public SyncedGameInstance() {
			Computers = new List<SyncedComputer>();
			Addons = new List<SyncedAddon>();
		}
	}
}
