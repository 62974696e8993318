/*
 * A node of the export selection tree sent to and from the client: a path entry with its flags and
 * child nodes. Only IsSelected and Children can be set after construction, and a null IsSelected
 * is left out of the JSON.
 */
using Newtonsoft.Json;

namespace Dratavo.Radium.Modpacks.Models
{
	public class ExportModpackItemModel
	{
		public string Name { get; private set; }
		public string Path { get; private set; }
		public bool IsDisabled { get; private set; }
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsSelected { get; set; }
		public bool IsValid { get; private set; }
		public bool? IsUnknown { get; private set; }
		public ExportModpackItemModel[] Children { get; set; }

		public ExportModpackItemModel(string name, string path, bool? isSelected, bool isDisabled, bool isValid, bool? isUnknown, ExportModpackItemModel[] children)
		{
			Name = name;
			Path = path;
			IsSelected = isSelected;
			IsDisabled = isDisabled;
			IsValid = isValid;
			IsUnknown = isUnknown;
			Children = children;
		}
	}
}
