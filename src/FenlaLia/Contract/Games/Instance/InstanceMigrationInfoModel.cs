namespace FenlaLia.Contract.Games.Instance
{
	/// <summary>
	/// Tells the client whether the instance was converted from another flavor, and from which.
	/// </summary>
	public class InstanceMigrationInfoModel
	{
		public bool isFlavorConverted { get; private set; }
		public string oldFlavor { get; private set; }

		public InstanceMigrationInfoModel(bool isFlavorConverted, string oldFlavor)
		{
			this.isFlavorConverted = isFlavorConverted;
			this.oldFlavor = oldFlavor;
		}
	}
}
