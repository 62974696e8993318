/*
 * Wraps one Project that serves as both parent addon and mod, so the base Name prefers that
 * project's non-empty name, and files and cache state pass straight through to it.
 */
using System;
using System.Linq;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Newtonsoft.Json;

namespace Dratavo.Radium.Addons
{
	[JsonObject(MemberSerialization.OptIn)]
	public class BrowsableAddon : BaseAddon
	{
		/// <summary>
		/// Only this field is serialized; after the parameterless constructor it stays null until
		/// JSON fills it or UpdateParentAddOn runs.
		/// </summary>
		[JsonProperty("parentAddon")]
		private Project _parentAddon;

		public BrowsableAddon()
			: base(0)
		{
		}

		public BrowsableAddon(Project parentAddon)
			: base(parentAddon != null ? parentAddon.Id : 0)
		{
			if (parentAddon == null)
				throw new ArgumentNullException("parentAddon");

			_parentAddon = parentAddon;
		}

		public sealed override Project ParentAddon
		{
			get { return _parentAddon; }
		}

		public sealed override Project Mod
		{
			get { return ParentAddon; }
		}

		public ProjectFile[] Files
		{
			get { return ParentAddon.Files.Values.ToArray(); }
			// Rebuilds the project's dictionary keyed by Id, so duplicate Ids make ToDictionary
			// throw.
			set { ParentAddon.Files = value.ToDictionary(p => p.Id); }
		}

		public bool IsFilesCacheExpired
		{
			get { return ParentAddon.IsFilesCacheExpired; }
		}

		public DateTime FilesCacheDate
		{
			get { return ParentAddon.FilesCacheDate; }
			set { ParentAddon.FilesCacheDate = value; }
		}

		public void UpdateParentAddOn(Project value)
		{
			_parentAddon = value;
		}
	}
}
