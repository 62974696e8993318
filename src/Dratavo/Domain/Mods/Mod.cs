/*
 * Holds a project for display and install: identity, authors, attachments, categories, latest
 * files and per-game-version latest file pointers, plus derived lookups for the default
 * attachment, file, author and category. Two timestamps with ten-minute windows show whether the
 * cached project data and its file list need refreshing. Empty is one shared placeholder instance,
 * while CreateEmpty builds a new instance with the same values on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Domain.Mods.Files;

namespace Dratavo.Domain.Mods
{
    public class Mod
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<ModAuthor> Authors { get; set; }

        public List<ModAttachment> Attachments { get; set; }

        public string WebsiteUrl { get; set; }

        public int GameId { get; set; }

        public string Summary { get; set; }

        public int DefaultFileId { get; set; }

        public double DownloadCount { get; set; }

        public List<ModFile> LatestFiles { get; set; }

        public List<ModCategory> Categories { get; set; }

        public ProjectStatus Status { get; set; }

        public int PrimaryCategoryId { get; set; }

        public CategorySection CategorySection { get; set; }

        /// <summary>
        /// Folder is the fallback when no category section is set.
        /// </summary>
        public GameSectionPackageMapPackageType PackageType => CategorySection?.PackageType ?? GameSectionPackageMapPackageType.Folder;

        public List<GameVersionLatestFile> GameVersionLatestFiles { get; set; }

        public string GameName { get; set; }

        public static Mod CreateEmpty()
        {
            return new Mod
            {
                Id = 0,
                GameVersionLatestFiles = new List<GameVersionLatestFile>(),
                Attachments = new List<ModAttachment>(),
                Authors = new List<ModAuthor>(),
                Categories = new List<ModCategory>(),
                CategorySection = new CategorySection(),
                LatestFiles = new List<ModFile>(),
                Status = ProjectStatus.Approved
            };
        }

        /// <summary>
        /// A single static, mutable instance shared by all callers; IsProjectInstallValid compares
        /// against it by reference, so changing its properties affects every user.
        /// </summary>
        public static Mod Empty = new Mod
        {
            Id = 0,
            GameVersionLatestFiles = new List<GameVersionLatestFile>(),
            Attachments = new List<ModAttachment>(),
            Authors = new List<ModAuthor>(),
            Categories = new List<ModCategory>(),
            CategorySection = new CategorySection(),
            LatestFiles = new List<ModFile>(),
            Status = ProjectStatus.Approved
        };

        public ModAttachment DefaultAttachment => Attachments?.FirstOrDefault(p => p.IsDefault);

        public Dictionary<int, ModFile> Files { get; set; }

        /// <summary>
        /// Authors must be non-null; the first author counts as primary.
        /// </summary>
        public ModAuthor PrimaryAuthor => Authors.FirstOrDefault();

        public string PrimaryAuthorName => PrimaryAuthor?.Name;

        /// <summary>
        /// Uses the file whose Id equals DefaultFileId, otherwise the first latest file, and
        /// returns null when LatestFiles is null or empty.
        /// </summary>
        public ModFile DefaultFile => LatestFiles?.FirstOrDefault(p => p.Id == DefaultFileId) ?? LatestFiles?.FirstOrDefault();

        public ModCategory PrimaryCategory => Categories.FirstOrDefault(c => c.CategoryId == PrimaryCategoryId);

        public DateTime CacheDate { get; set; }

        /// <summary>
        /// Expires ten minutes after CacheDate, compared against UTC, so CacheDate must be stored
        /// in UTC. Example: a date of 12:00 UTC expires after 12:10, and an unset DateTime.MinValue
        /// is always expired.
        /// </summary>
        public bool IsCacheExpired => CacheDate.AddMinutes(10) < DateTime.UtcNow;

        public DateTime FilesCacheDate { get; set; }

        public bool IsFilesCacheExpired => FilesCacheDate.AddMinutes(10) < DateTime.UtcNow;
    }
}
