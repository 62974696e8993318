/*
 * Turns addon IDs into packed entries, rejects packs over the size limit, then writes the list as
 * XML to the given path and remembers that path.
 */
using System.IO;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Enumerations;

namespace Dratavo.Radium.Addons.Packs
{
	public static class PackManager
	{
		public static string LastSavePath { get; set; }
		public static int MaxAddonsPerPack { get { return 100; } }


		public static SaveAddonPackInfo SavePack(IGameInstance gameInstance, string name, bool useLatestFile, int[] addonIDs)
		{
			var addons = addonIDs.Select(id => {
				var info = gameInstance.GetAddOnById(id);
				// With useLatestFile set, file ID 0 leaves the entry unpinned; otherwise it pins
				// the current latest file, found via the database when the instance has no info.
				var fileID = useLatestFile ? 0 : info != null ? info.LatestFile.Id : gameInstance.GetLatestFile(gameInstance.AddonDatabase.GetAddOnById(id, false), true).Id;
				return new PackedAddOn { ID = id, FileID = fileID };
			}).ToArray();
			return SavePack(name, addons);
		}
		public static SaveAddonPackInfo SavePack(string name, PackedAddOn[] addons)
		{
			// For example, 101 entries returns TooManyAddons with a null path and writes nothing.
			if (addons.Length > MaxAddonsPerPack)
			{
				return new SaveAddonPackInfo(ESavePackResult.TooManyAddons, null);
			}
			var saveList = new PackedAddOnList();
			foreach (var addon in addons)
			{
				saveList.Projects.Add(addon);
			}

			var xmlSerializer = new XmlSerializer(typeof(PackedAddOnList));
			using (TextWriter writer = new StreamWriter(name))
			{
				xmlSerializer.Serialize(writer, saveList);
				writer.Close();
			}
			// Set only after serialization finished without throwing.
			LastSavePath = name;
			return new SaveAddonPackInfo(ESavePackResult.Successful, name);
		}
	}
}
