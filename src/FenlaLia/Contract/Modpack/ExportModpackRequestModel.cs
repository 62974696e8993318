/*
 * Carries the settings for a modpack export request: the game and modpack to export, the output
 * path, the package name and version, an optional recommended RAM value, a flag for leaving jars
 * out of overrides, and the root of the export item tree.
 */
namespace FenlaLia.Contract.Modpack
{
	using Newtonsoft.Json;

	public class ExportModpackRequestModel : BaseServiceRequest<ExportModpackRequestModel>
	{
		[JsonProperty("gameId")]
		public int GameId { get; set; }

		[JsonProperty("modpackId")]
		public string ModpackId { get; set; }

		[JsonProperty("targetPath")]
		public string TargetPath { get; set; }

		[JsonProperty("packageName")]
		public string PackageName { get; set; }

		[JsonProperty("packageVersion")]
		public string PackageVersion { get; set; }

		[JsonProperty("recommendedRam")]
		public int? RecommendedRam { get; set; }

		[JsonProperty("rootNode")]
		public ExportModpackItemModel RootNode { get; set; }

		[JsonProperty("excludeJarsFromOverrides")]
		public bool ExcludeJarsFromOverrides { get; set; }
	}
}
