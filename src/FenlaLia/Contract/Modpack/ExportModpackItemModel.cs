/*
 * Describes one node in a modpack export tree. Each node carries a name, a path, flags for
 * selection, disabled state, validity and unknown status, and an array of child nodes of the same
 * type, so a root node can hold a nested hierarchy of items.
 */
namespace FenlaLia.Contract.Modpack
{
	using FenlaLia.Contract.Project;
	using Newtonsoft.Json;

	public class ExportModpackItemModel
	{
		public string Name { get; }

		public string Path { get; }

		public bool IsDisabled { get; }

		/// <summary>
		/// When the selection is null, the serialized JSON leaves the field out entirely instead of
		/// writing null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsSelected { get; set; }

		public bool IsValid { get; }

		public bool? IsUnknown { get; private set; }

		public FileEnvironmentTypeModel? FileEnvironmentType { get; private set; }

		public bool? AllowModDistribution { get; private set; }

		public ExportDisabledReasonModel? ExportDisabledReason { get; private set; }

		public ExportModpackItemModel[] Children { get; }

		public ExportModpackItemModel(string name, string path, bool? isSelected, bool isDisabled, bool isValid, bool? isUnknown, ExportModpackItemModel[] children)
		{
			this.Name = name;
			this.Path = path;
			this.IsSelected = isSelected;
			this.IsDisabled = isDisabled;
			this.IsValid = isValid;
			this.IsUnknown = isUnknown;
			this.Children = children;
		}
	}
}
