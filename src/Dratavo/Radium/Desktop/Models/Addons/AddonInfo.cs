/*
 * Builds a desktop-facing, JSON-serializable snapshot of an addon by copying fields from a
 * BaseAddon and from its ParentAddOn. Nested attachments, files and the category section are
 * turned into their Info types through conversion methods. Each property except GameID and
 * LatestFiles can only be set inside the constructor. The change-log type only passes its text to
 * ChangeLogInfo, and the detail type has no members.
 */
using System;
using System.Linq;
using Dratavo.AddOns;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Games;
using Dratavo.Radium.Desktop.Utility;
using Newtonsoft.Json;

namespace Dratavo.Radium.Desktop.Models.Addons
{
	public class AddonInfo : IDesktopAdapterModel
	{
		
		[JsonProperty]
		public int ID { get; private set; }
		
		[JsonProperty]
		public String Name { get; private set; }
		
		[JsonProperty]
		public String PrimaryAuthor { get; private set; }
		
		/// <summary>
		/// The constructor never leaves this null: when the addon has no author list, it holds a
		/// placeholder entry instead.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public String[] Authors { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public String WebsiteUrl { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public String DonationUrl { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public AddonAttachmentInfo Image { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public AddonAttachmentInfo[] Images { get; private set; }
		
		/// <summary>
		/// Has no JsonProperty attribute, but Newtonsoft still writes it because it has a public
		/// getter.
		/// </summary>
		public Int32 PrimaryCategoryID { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public Int32[] CategoryIDs { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public AddonCategorySectionInfo CategorySection { get; private set; }
		
		[JsonProperty]
		public String Summary { get; private set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public Double Downloads { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public Double Popularity { get; private set; }
		
		/// <summary>
		/// Omitted from the JSON when the addon has no rank.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)] 
		public Int32? Rank { get; private set; }
		
		/// <summary>
		/// Has a public setter, unlike most properties here, so callers can reassign the game after
		/// construction; the constructor copies it from GameTypeID.
		/// </summary>
		public Int32 GameID { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public Boolean IsFeatured { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public AddonFileInfo DefaultFile { get; private set; }
		
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public AddonFileInfo[] LatestFiles { get; set; }
		
		public DateTime LastUpdated { get; private set; }

		public String[] SupportedVersions { get; private set; }

		#region Constructor

		/// <summary>
		/// 	Initializes a new instance of the <see cref="AddonInfo" /> class.
		/// </summary>
		/// <param name = "addon">The addon.</param>
		public AddonInfo(BaseAddon addon) {
			// ID, Name, PrimaryAuthor, Authors, Rank, GameID and SupportedVersions come from the
			// BaseAddon; everything else comes from this parent AddOn.
			AddOn cAddon = addon.ParentAddOn;
			AddonAttachmentInfo[] attachments = cAddon.Attachments.ToAddonAttachmentInfos();
			// Each null-guarded conversion below leaves its property null when the source is
			// missing, so that property is then left out of the JSON.
			AddonFileInfo massFile = cAddon.DefaultFile != null ? cAddon.DefaultFile.ToAddonFileInfo() : null;
			String[] supportedVersions = addon.GetSupportedVersions();
			Int32[] categoryIDs = cAddon.Categories != null ? cAddon.Categories.Select(c => c.Id).ToArray() : null;
			AddonCategorySectionInfo categorySection = cAddon.CategorySection != null ? cAddon.CategorySection.ToAddonCategorySectionInfo() : null;
			// For example, an addon whose Authors is null gets Authors = ["No Known Authors"],
			// while PrimaryAuthor is still copied unchanged.
			String[] authors = addon.Authors != null ? addon.Authors.Select(a => a.Name).ToArray() : new[] {"No Known Authors"};
			AddonFileInfo[] recentFiles = cAddon.LatestFiles != null ? cAddon.LatestFiles.ToAddonFileInfos() : null;

			ID = addon.ID;
			Name = addon.Name;
			PrimaryAuthor = addon.PrimaryAuthor;
			Authors = authors;
			WebsiteUrl = cAddon.WebSiteURL;
			DonationUrl = cAddon.DonationUrl;
			Image = cAddon.GetDefaultImageAttachmentInfo();
			Images = attachments;
			PrimaryCategoryID = cAddon.PrimaryCategoryId;
			CategoryIDs = categoryIDs;
			CategorySection = categorySection;
			Summary = cAddon.Summary;
			Downloads = cAddon.DownloadCount;
			Popularity = cAddon.PopularityScore;
			Rank = addon.Rank;
			IsFeatured = Convert.ToBoolean(cAddon.IsFeatured);
			DefaultFile = massFile;
			// Without a default file this is default(DateTime), which is DateTime.MinValue, not
			// the current time.
			LastUpdated = cAddon.DefaultFile != null ? cAddon.DefaultFile.FileDate : new DateTime();
			SupportedVersions = supportedVersions;
			LatestFiles = recentFiles;
			GameID = addon.GameTypeID;
		}
		#endregion
	}

	public class AddonInstanceChangeLogInfo : ChangeLogInfo
	{
		public AddonInstanceChangeLogInfo(String text)
			: base(text) {
		}
	}

	public class AddonInstanceDetailInfo : IDesktopAdapterModel
	{
		public AddonInstanceDetailInfo() {
		}
	}
}
