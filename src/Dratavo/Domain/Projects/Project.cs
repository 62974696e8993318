/*
 * Mutable model of a project with its authors, attachments, files and categories, plus computed
 * views over them. Derived properties pick fallbacks: the package type is Folder when there is no
 * category section, and the default file is the first latest file when no file has DefaultFileId.
 * Both cache flags expire ten minutes after their stamp, measured against UTC now. CreateEmpty and
 * the shared Empty instance build the same placeholder with empty lists.
 */
namespace Dratavo.Domain.Projects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Dratavo.Domain.Games;
    using Dratavo.Domain.Minecraft.ModLoader;
    using Dratavo.Domain.Modpacks.Export;
    using Dratavo.Domain.Projects.Files;

    public class Project
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<ProjectAuthor> Authors { get; set; }

        public List<ProjectAttachment> Attachments { get; set; }

        public string WebsiteUrl { get; set; }

        public string IssuesUrl { get; set; }

        public string WikiUrl { get; set; }

        public int GameId { get; set; }

        public string Summary { get; set; }

        public int DefaultFileId { get; set; }

        public double DownloadCount { get; set; }

        public List<ProjectFile> LatestFiles { get; set; }

        public List<ProjectCategory> Categories { get; set; }

        public ProjectStatus Status { get; set; }

        public int PrimaryCategoryId { get; set; }

        public CategorySection CategorySection { get; set; }

        public GameSectionPackageMapPackageType PackageType => CategorySection == null ? GameSectionPackageMapPackageType.Folder : CategorySection.PackageType;

        public ProjectAttachment DefaultAttachment => Attachments?.FirstOrDefault(p => p.IsDefault) ?? null;

        public string PrimaryAuthorName => PrimaryAuthor?.Name;

        /// <summary>
        /// Authors must not be null here, unlike the lists behind DefaultAttachment and
        /// DefaultFile; an empty list gives null, and PrimaryAuthorName is then null too.
        /// </summary>
        public ProjectAuthor PrimaryAuthor => Authors.FirstOrDefault();

        /// <summary>
        /// Example: with DefaultFileId 7 and latest files 5 and 9, the result is file 5; a null
        /// LatestFiles gives null.
        /// </summary>
        public ProjectFile DefaultFile => LatestFiles?.FirstOrDefault(p => p.Id == DefaultFileId) ?? LatestFiles?.FirstOrDefault();

        /// <summary>
        /// Categories must not be null; the result is null when no category has PrimaryCategoryId.
        /// </summary>
        public ProjectCategory PrimaryCategory => Categories.FirstOrDefault(c => c.CategoryId == PrimaryCategoryId);

        public List<GameVersionLatestFile> GameVersionLatestFiles { get; set; }

        public DateTime CacheDate { get; set; }

        /// <summary>
        /// CacheDate is compared with UTC now, so it must be stored in UTC; stamped at 12:00, the
        /// cache counts as expired from just after 12:10.
        /// </summary>
        public bool IsCacheExpired => CacheDate.AddMinutes(10) < DateTime.UtcNow;

        public bool AllowModDistribution { get; set; }

        public string GroupId { get; set; }

        public ExportDisabledReason ExportDisabledReason { get; set; }

        public DateTime FilesCacheDate { get; set; }

        /// <summary>
        /// Same ten-minute rule as IsCacheExpired, applied to the Files dictionary's stamp.
        /// </summary>
        public bool IsFilesCacheExpired => FilesCacheDate.AddMinutes(10) < DateTime.UtcNow;

        public Dictionary<int, ProjectFile> Files { get; set; }

        public static Project CreateEmpty()
        {
            return new Project
            {
                Id = 0,
                GameVersionLatestFiles = new List<GameVersionLatestFile>(),
                Attachments = new List<ProjectAttachment>(),
                Status = ProjectStatus.Approved,
                LatestFiles = new List<ProjectFile>(),
                Categories = new List<ProjectCategory>(),
                Authors = new List<ProjectAuthor>(),
                CategorySection = new CategorySection()
            };
        }

        /// <summary>
        /// A shared, mutable static instance; IsProjectInstallValid compares against this exact
        /// object, so copies from CreateEmpty do not match it.
        /// </summary>
        public static Project Empty = new Project
        {
            Id = 0,
            GameVersionLatestFiles = new List<GameVersionLatestFile>(),
            Attachments = new List<ProjectAttachment>(),
            Status = ProjectStatus.Approved,
            LatestFiles = new List<ProjectFile>(),
            Categories = new List<ProjectCategory>(),
            Authors = new List<ProjectAuthor>(),
            CategorySection = new CategorySection()
        };
    }
}
