/*
 * Carries the inputs of one modpack export: the modpack id, the target path, the package name and
 * version, an optional recommended RAM value, the chosen item tree and whether jar files are left
 * out of overrides.
 */
namespace Dratavo.Domain.Modpacks.Export
{
	public class ExportModpackCommand
	{
		public string ModpackId { get; set; }

		public string TargetPath { get; set; }

		public string PackageName { get; set; }

		public string PackageVersion { get; set; }

		public int? RecommendedRam { get; set; }

		public ExportModpackItem RootNode { get; set; }

		public bool ExcludeJarsFromOverrides { get; set; }
	}
}
