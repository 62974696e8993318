/*
 * Describes one file or folder in a modpack's export tree, with its flags, environment,
 * distribution permission and child nodes. Only IsSelected and Children can be changed after
 * construction; every other property is set through the full constructor.
 */
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Modpacks.Export
{
	public class ExportModpackItem
	{
		public string Name { get; private set; }

		public string Path { get; private set; }

		public bool IsDisabled { get; private set; }

		public ExportDisabledReason? ExportDisabledReason { get; private set; }

		public bool? IsSelected { get; set; }

		public bool IsValid { get; private set; }

		public bool? IsUnknown { get; private set; }

		public bool? AllowModDistribution { get; private set; }

		public FileEnvironmentType? FileEnvironmentType { get; private set; }

		public ExportModpackItem[] Children { get; set; }

		/// <summary>
		/// Leaves every property at its default: null for strings, nullable flags and Children, and
		/// false for IsDisabled and IsValid.
		/// </summary>
		public ExportModpackItem()
		{
		}

		/// <summary>
		/// Copies each argument into the property of the same name without checking it, so a null
		/// children array stays null rather than becoming empty.
		/// </summary>
		public ExportModpackItem(string name, string path, bool? isSelected, bool isDisabled,
			ExportDisabledReason? exportDisabledReason, bool isValid, bool? isUnknown,
			FileEnvironmentType? fileEnvironmentType, bool? allowModDistribution,
			ExportModpackItem[] children)
		{
			Name = name;
			Path = path;
			IsSelected = isSelected;
			IsDisabled = isDisabled;
			IsValid = isValid;
			IsUnknown = isUnknown;
			FileEnvironmentType = fileEnvironmentType;
			Children = children;
			AllowModDistribution = allowModDistribution;
			ExportDisabledReason = exportDisabledReason;
		}
	}
}
