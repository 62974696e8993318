/*
 * Holds a pack's ID, name, download count and addon count, all set once by the constructor and
 * read-only from outside.
 */
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class AddonPackInfo : IDesktopAdapterModel
	{
		public int ID { get; private set; }
		public string Name { get; private set; }
		public int Downloads { get; private set; }
		public int NumberOfAddons { get; private set; }

		/// <summary>
		/// Values are stored as given, with no range or null checks.
		/// </summary>
		public AddonPackInfo(int id, string name, int downloads, int numberOfAddons)
		{
			this.ID = id;
			this.Name = name;
			this.Downloads = downloads;
			this.NumberOfAddons = numberOfAddons;
		}
	}
}
