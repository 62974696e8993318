namespace Dratavo.Compression.Zip
{
	/// <summary>
	/// A file to add to a zip archive, with the name it gets inside the archive.
	/// </summary>
	public class ZipItem
	{
		/// <summary>
		/// The entry name inside the archive. FullPath is the file on disk that is read.
		/// </summary>
		public string Name
		{
			get; private set;
		}

		public string FullPath
		{
			get; private set;
		}

		public ZipItem(string name, string fullPath)
		{
			Name = name;
			FullPath = fullPath;
		}
	}
}
