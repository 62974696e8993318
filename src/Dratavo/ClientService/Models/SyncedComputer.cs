/*
 * A serializable description of one computer in a sync group. It holds the computer's ID and name
 * plus a game instance GUID and label, and derives a label for display.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace Dratavo.ClientService.Models {
	[DataContract]
	public class SyncedComputer : INotifyPropertyChanged {

		[DataMember]
		public int ComputerID { get; set; }

		[DataMember]
		public string ComputerName { get; set; }

		[DataMember]
		public string InstanceGuid { get; set; }

		[DataMember]
		public string InstanceLabel { get; set; }

		/// <summary>
		/// This is not a DataMember; it is rebuilt on every read. For example, "Desk" and "Main"
		/// give "Desk - Main", and a null part is written as empty, giving "Desk - ".
		/// </summary>
		public string DisplayLabel => $"{ComputerName} - {InstanceLabel}";

		#region INotifyPropertyChanged Members

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged( string name ) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
