/*
 * Describes a mod as the server returns it, plus lookups and cache timestamps. DefaultFile,
 * PrimaryAuthor and PrimaryCategory pick entries out of LatestFiles, Authors and Categories using
 * MainFileId and PrimaryCategoryId. CacheDate and FilesCacheDate are checked against the current
 * UTC time to decide expiry, and Mod.Empty is a shared placeholder whose empty lists make the
 * lookups return null.
 */
using Dratavo.Server.Contract.Mods;
using Dratavo.Server.Contract.Mods.Files;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Dratavo.Domain.Projects;

namespace Dratavo.Server.Contract.Mods
{
	public class Mod
	{
		[JsonProperty("allowModDistribution", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool AllowModDistribution { get; set; }

		[JsonProperty("groupId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string GroupId { get; set; }

		[JsonProperty("authors", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModAuthor> Authors { get; set; }

		[JsonProperty("categories", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModCategory> Categories { get; set; }

		[JsonProperty("classId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int ClassId { get; set; }

		[JsonProperty("downloadCount", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public double DownloadCount { get; set; }

		[JsonProperty("gameId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int GameId { get; set; }

		[JsonProperty("gamePopularityRank", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int GamePopularityRank { get; set; }

		[JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int Id { get; set; }

		[JsonProperty("isFeatured", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool IsFeatured { get; set; }
		
		[JsonProperty("latestFiles", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<ModFile> LatestFiles { get; set; }

		[JsonProperty("latestFilesIndexes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public List<LatestFilesIndexes> LatestFilesIndexes { get; set; }

		[JsonProperty("links", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public Links Links { get; set; }

		[JsonProperty("logo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ModAttachment Logo { get; set; }

		/// <summary>
		/// DefaultFile looks for this id in LatestFiles; it is 0 when the key is absent.
		/// </summary>
		[JsonProperty("mainFileId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int MainFileId { get; set; }

		[JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		[JsonProperty("primaryCategoryId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public int PrimaryCategoryId { get; set; }

		[JsonProperty("galleryItems", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<GalleryItem> GalleryItems { get; set; }

		[JsonProperty("status", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public ProjectStatus Status { get; set; }

		[JsonProperty("summary", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public string Summary { get; set; }

		[JsonProperty("isAvailable", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
		public bool IsAvailable { get; set; }
		
		/// <summary>
		/// Has no JsonProperty attribute, so Newtonsoft.Json maps it under the name Files; nothing
		/// in this class fills or reads it.
		/// </summary>
		public Dictionary<int, ModFile> Files { get; set; }
		
		public string PrimaryAuthorName => PrimaryAuthor?.Name;
		
		/// <summary>
		/// Requires Authors to be set: FirstOrDefault on a null list throws ArgumentNullException,
		/// while an empty list gives null, which PrimaryAuthorName passes on as a null name.
		/// </summary>
		public ModAuthor PrimaryAuthor {
			get {
				return Authors.FirstOrDefault();
			}
		}

		/// <summary>
		/// Falls back to the first latest file when none has MainFileId. With MainFileId 5 and
		/// latest ids [3, 5] it returns file 5; with MainFileId 9 it returns file 3; an empty or
		/// null list gives null.
		/// </summary>
		public ModFile DefaultFile {
			get {
				if(this.LatestFiles == null) {
					return null;
				}

				return this.LatestFiles.FirstOrDefault(p => p.Id == this.MainFileId) ?? this.LatestFiles.FirstOrDefault();
			}	
		}

		/// <summary>
		/// Returns null when no category has PrimaryCategoryId; unlike DefaultFile there is no null
		/// check, so Categories must be set.
		/// </summary>
		public ModCategory PrimaryCategory {
			get {
				return Categories.FirstOrDefault(c => c.Id == PrimaryCategoryId);
			}
		}

		public DateTime CacheDate { get; set; }
		
		/// <summary>
		/// Expired once more than ten minutes have passed since CacheDate, which must hold a UTC
		/// time. With CacheDate 12:00 it is fresh at exactly 12:10 and expired at 12:10:01; an
		/// unset CacheDate, DateTime.MinValue, counts as expired.
		/// </summary>
		public bool IsCacheExpired => CacheDate.AddMinutes(10) < DateTime.UtcNow;
		
		public DateTime FilesCacheDate { get; set; }
		
		/// <summary>
		/// Same ten-minute rule applied to FilesCacheDate on its own, so file data can expire while
		/// the mod data is still fresh.
		/// </summary>
		public bool IsFilesCacheExpired => FilesCacheDate.AddMinutes(10) < DateTime.UtcNow;
		
		/// <summary>
		/// One static instance shared by every caller, so a change to it shows wherever Empty is
		/// used. Its unset CacheDate makes IsCacheExpired true.
		/// </summary>
		public static Mod Empty = new Mod() {
			Id = 0,
			LatestFilesIndexes = new List<LatestFilesIndexes>(),
			GalleryItems = new List<GalleryItem>(),
			Logo = new ModAttachment(),
			IsAvailable = false,
			Status = ProjectStatus.Approved,
			LatestFiles = new List<ModFile>(),
			Categories = new List<ModCategory>(),
			Authors = new List<ModAuthor>()
		};
	}
}
