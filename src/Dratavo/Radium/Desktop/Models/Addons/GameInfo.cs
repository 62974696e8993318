/*
 * Game model for Newtonsoft.Json: the constructor stores ID, name, avatar URL and support flag,
 * and converts the category sections to AddonCategorySectionInfo values.
 */
using System.Collections.Generic;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Utility;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class GameInfo : IDesktopAdapterModel
	{
		/// <summary>
		/// JsonProperty lets Json.NET use this property despite its private setter.
		/// </summary>
		[JsonProperty]
		public int ID
		{
			get;
			private set;
		}
		[JsonProperty]
		public string Name
		{
			get;
			private set;
		}
		[JsonProperty]
		public bool SupportsAddons {
			get;
			private set;
		}
		/// <summary>
		/// A null AvatarUrl is left out of the serialized output.
		/// </summary>
		[JsonProperty(NullValueHandling=NullValueHandling.Ignore)]
		public string AvatarUrl
		{
			get;
			private set;
		}

		public AddonCategorySectionInfo[] CategorySections
		{
			get;
			set;
		}

		/// <summary>
		/// supportsAddons stays false unless the caller passes true.
		/// </summary>
		public GameInfo(int id, string name, string avatarUrl, IEnumerable<Dratavo.AddOns.CategorySection> sections, bool supportsAddons = false)
		{
			this.ID = id;
			this.Name = name;
			this.AvatarUrl = avatarUrl;
			this.CategorySections = sections.ToAddonCategorySectionInfos();
			this.SupportsAddons = supportsAddons;
		}
	}
}
