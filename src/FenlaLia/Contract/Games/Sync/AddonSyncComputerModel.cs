/*
 * Holds the identity and labels of one computer taking part in addon sync; only the constructor
 * shown assigns the properties, and their private setters stop outside code from changing them.
 */
namespace FenlaLia.Contract.Games.Sync {
	public class AddonSyncComputerModel {
		public int Id { get; private set; }
		public string Name { get; private set; }
		public string InstanceGuid { get; private set; }
		public string InstanceLabel { get; private set; }
		public string DisplayLabel { get; private set; }

		public AddonSyncComputerModel(
			int id,
			string name,
			string instanceGuid,
			string instanceLabel,
			string displayLabel
			) {

			Id = id;
			Name = name;
			InstanceGuid = instanceGuid;
			InstanceLabel = instanceLabel;
			DisplayLabel = displayLabel;
		}
	}
}
