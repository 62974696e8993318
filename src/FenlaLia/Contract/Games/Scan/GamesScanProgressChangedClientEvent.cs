/*
 * Holds one scan progress report, fixed at construction: the volume being scanned (its label, and
 * its index out of a total count), a progress number, and the root and current folders.
 */
namespace FenlaLia.Contract.Games.Scan
{
	/// <summary>
	/// Progress of a games scan as sent to the client.
	/// </summary>
	public class GamesScanProgressChangedClientEvent
	{
		/// <summary>
		/// Nothing is validated, so null folders or an index beyond totalVolumeCount pass through
		/// unchanged.
		/// </summary>
		public GamesScanProgressChangedClientEvent(string currentVolumeLabel, int currentVolumeIndex, int totalVolumeCount, int progress, string rootFolder, string currentFolder)
		{
			this.currentVolumeLabel = currentVolumeLabel;
			this.currentVolumeIndex = currentVolumeIndex;
			this.totalVolumeCount = totalVolumeCount;
			this.progress = progress;
			this.rootFolder = rootFolder;
			this.currentFolder = currentFolder;
		}

		public string currentVolumeLabel { get; private set; }
		public int currentVolumeIndex { get; private set; }
		public int totalVolumeCount { get; private set; }
		public int progress { get; private set; }
		public string rootFolder { get; private set; }
		public string currentFolder { get; private set; }
	}
}
