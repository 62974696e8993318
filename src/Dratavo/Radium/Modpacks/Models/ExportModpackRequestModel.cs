using Dratavo.Radium.DesktopService.Features.Mods.Contracts.Common;
using Newtonsoft.Json;

namespace Dratavo.Radium.Modpacks.Models
{
	/// <summary>
	/// Request body for exporting a modpack; RootNode carries the selection tree the user picked,
	/// and only its selected items are meant for export.
	/// </summary>
	public class ExportModpackRequestModel : BaseServiceRequest<ExportModpackRequestModel>
	{
		/// <summary>
		/// Export location of modpack
		/// </summary>
		[JsonProperty("targetPath")]
		public string TargetPath { get; set; }

		/// <summary>
		/// Name of exported modpack
		/// </summary>
		[JsonProperty("packageName")]
		public string PackageName { get; set; }

		/// <summary>
		/// Version of exported modpack
		/// </summary>
		[JsonProperty("packageVersion")]
		public string PackageVersion { get; set; }

		/// <summary>
		/// Represents the root Selection Item/s to export from service
		/// </summary>
		[JsonProperty("rootNode")]
		public ExportModpackItemModel RootNode { get; set; }
	}
}
