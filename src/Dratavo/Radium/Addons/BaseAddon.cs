using Dratavo.Radium.InstallManagement;
using System;
using Newtonsoft.Json;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Radium.Addons
{
	/// <summary>
	/// Only members marked for JSON are serialized; here none are, so a derived type must mark its
	/// own state.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[Serializable]
	public abstract class BaseAddon
	{
		private InstallToken _installToken;
		private string _name;

		public abstract Project ParentAddon { get; }
		public abstract Project Mod { get; }

		protected BaseAddon(int addonID, string name)
			: this(addonID)
		{
			_name = name;
		}

		protected BaseAddon(int addonID)
		{
			ModID = addonID;
		}

		public virtual InstallToken InstallToken
		{
			get { return _installToken; }
			set
			{
				// Reference comparison, so an equal but distinct token still replaces the stored
				// one.
				if (_installToken != value)
					_installToken = value;
			}
		}

		/// <summary>
		/// The ID of the mod
		/// </summary>
		public int ModID { get; private set; }

		/// <summary>
		/// The name of the addon.
		/// </summary>
		public string Name
		{
			get
			{
				var mod = this.Mod;

				// When the mod has a non-empty name, the mod's name wins over the name given at
				// construction.
				if (!string.IsNullOrEmpty(mod?.Name))
				{
					return mod.Name;
				}

				return _name;
			}
			private set { _name = value; }
		}

		/// <summary>
		/// Throws when the parent is null, as with a default-constructed derived instance.
		/// </summary>
		public ProjectFile DefaultFile
		{
			get { return ParentAddon.DefaultFile; }
		}
	}
}
