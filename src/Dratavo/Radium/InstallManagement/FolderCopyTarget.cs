/*
 * Pairs a file-system entry with a target path string and an install item, all three set by the
 * constructor and left open to change through public setters.
 */
using Dratavo.Radium.Addons.Models;
using System.IO;

namespace Dratavo.Radium.InstallManagement
{
	public class FolderCopyTarget
	{
		/// <summary>
		/// Typed as FileSystemInfo, so it may hold either a file or a directory.
		/// </summary>
		public FileSystemInfo Source { get; set; }
		public string Target { get; set; }
		public AddonFileInstallMetadataItem InstallItem { get; set; }

		public FolderCopyTarget(FileSystemInfo source, string target, AddonFileInstallMetadataItem item)
		{
			this.Source = source;
			this.Target = target;
			this.InstallItem = item;
		}
        }
}
