/*
 * A serializable pair of addon and file IDs that a synced game instance lists.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace Dratavo.ClientService.Models {
	[DataContract]
	public class SyncedAddon : INotifyPropertyChanged {

		[DataMember]
		public int AddonId { get; set; }

		[DataMember]
		public int FileId { get; set; }

		#region INotifyPropertyChanged Members

		/// <summary>
		/// The attribute targets the event's backing delegate field, so its subscribers stay out of
		/// field-based serialization. The event is not a DataMember either.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged( string name ) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		#endregion
	}
}
