/*
 * Describes one unrecognized mod as a modlist item: its name, listed and on-disk file names,
 * install path and enabled state.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Addons;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Desktop.Models
{
	public class UnknownModResultInfo : IDesktopAdapterModel, IModlistItem
	{
		public string Name { get; private set; }
		public string FileName { get; private set; }
		public string FileNameOnDisk { get; private set; }
		/// <summary>
		/// Only InstallPath has a public setter, so it can change after construction while the
		/// other values stay fixed.
		/// </summary>
		public string InstallPath { get; set; }
		public string PrimaryAuthor { get { return "Unknown!"; } }
		public bool IsEnabled { get; private set; }

		public UnknownModResultInfo(string name, string filename, string fileNameOnDisk, string installPath, bool isEnabled)
		{
			Name = name;
			FileName = filename;
			FileNameOnDisk = fileNameOnDisk;
			InstallPath = installPath;
			IsEnabled = isEnabled;
		}
	}
}
