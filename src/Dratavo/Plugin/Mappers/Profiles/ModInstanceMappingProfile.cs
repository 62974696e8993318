/*
 * Registers AutoMapper maps that convert between the local database models and the domain objects
 * for addon instances, project instances, authors, tags and category sections. Most pairs are
 * mapped in both directions, so a stored record can be loaded into a domain object and written
 * back again. The map from tags to the contract model goes one way only. Where a domain member is
 * ignored on load, the mapped object keeps the value it held before mapping. Links that are not
 * read from the row, such as the game instance or the project, must therefore be attached by the
 * caller afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AutoMapper;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// Derives from Profile, so the CreateMap calls in its constructor are collected once the
    /// profile is added to a MapperConfiguration. Each map is keyed by its source and destination
    /// type pair.
    /// </summary>
    public class ModInstanceMappingProfile : Profile
    {
        /// <summary>
        /// Each CreateMap matches members by name. A ForMember with Ignore removes one destination
        /// member from that matching and from configuration validation, leaving it at whatever
        /// value the destination already holds.
        /// </summary>
        public ModInstanceMappingProfile()
        {
            // When an addon is loaded from its stored row, the install token, ignore flag, game
            // instance and installed module paths are not taken from the row. For example, mapping
            // into a new AddonInstance leaves GameInstance at that instance's own default, so code
            // that reads it afterwards must attach one first.
            CreateMap<ModInstanceLocalDatabaseModel, AddonInstance>()
                .ForMember((AddonInstance dest) => dest.InstallToken, (IMemberConfigurationExpression<ModInstanceLocalDatabaseModel, AddonInstance, InstallToken> opt) => opt.Ignore())
                .ForMember((AddonInstance dest) => dest.Ignored, (IMemberConfigurationExpression<ModInstanceLocalDatabaseModel, AddonInstance, bool> opt) => opt.Ignore())
                .ForMember((AddonInstance dest) => dest.GameInstance, (IMemberConfigurationExpression<ModInstanceLocalDatabaseModel, AddonInstance, IGameInstance> opt) => opt.Ignore())
                .ForMember((AddonInstance dest) => dest.InstalledModulePaths, (IMemberConfigurationExpression<ModInstanceLocalDatabaseModel, AddonInstance, IEnumerable<string>> opt) => opt.Ignore());
            // Saving goes the other way with no ignores. Each row member is filled from an
            // AddonInstance member with a matching name, or left at its default when no member
            // matches.
            CreateMap<AddonInstance, ModInstanceLocalDatabaseModel>();
            // Project instances are saved by plain name matching. The reverse map below ignores
            // seven members, so a save-then-load round trip does not restore those seven.
            CreateMap<ProjectInstance, ProjectInstanceLocalDatabaseModel>();
            // Authors map both ways by name alone, so a member that exists on only one side is
            // skipped during mapping without an error.
            CreateMap<ProjectAuthor, ModAuthorLocalDatabaseModel>();
            CreateMap<ModAuthorLocalDatabaseModel, ProjectAuthor>();
            // When a project instance is loaded, the Project link, ignore flag, installed targets,
            // mods folder path, install source, and issue and wiki links keep their pre-mapping
            // values. The caller must supply them.
            CreateMap<ProjectInstanceLocalDatabaseModel, ProjectInstance>()
                .ForMember((ProjectInstance dest) => dest.Project, (IMemberConfigurationExpression<ProjectInstanceLocalDatabaseModel, ProjectInstance, Project> opt) => opt.Ignore())
                .ForMember((ProjectInstance dest) => dest.Ignored, (IMemberConfigurationExpression<ProjectInstanceLocalDatabaseModel, ProjectInstance, bool> opt) => opt.Ignore())
                .ForMember((ProjectInstance dest) => dest.InstalledTargets, (IMemberConfigurationExpression<ProjectInstanceLocalDatabaseModel, ProjectInstance, List<string>> opt) => opt.Ignore())
                .ForMember((ProjectInstance dest) => dest.ModsFolderPath, (IMemberConfigurationExpression<ProjectInstanceLocalDatabaseModel, ProjectInstance, string> opt) => opt.Ignore())
                .ForMember((ProjectInstance dest) => dest.InstallSource, (IMemberConfigurationExpression<ProjectInstanceLocalDatabaseModel, ProjectInstance, InstallSource> opt) => opt.Ignore())
                .ForMember((ProjectInstance dest) => dest.IssuesUrl, (IMemberConfigurationExpression<ProjectInstanceLocalDatabaseModel, ProjectInstance, string> opt) => opt.Ignore())
                .ForMember((ProjectInstance dest) => dest.WikiUrl, (IMemberConfigurationExpression<ProjectInstanceLocalDatabaseModel, ProjectInstance, string> opt) => opt.Ignore());
            // Mapping through the IModInstance interface copies only the row members that are not
            // listed below. Identity, metadata, dates, status, preferences, flags, latest file,
            // category data and group stay as they were. Mapping an IModInstance onto an existing
            // row therefore updates only the remaining members, and the stored identity and
            // metadata survive.
            CreateMap<IModInstance, ModInstanceLocalDatabaseModel>()
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.InstanceID, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, Guid> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.ModSource, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, ProjectSourceType> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.CategoryClassID, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, int> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.GameInstanceID, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, Guid> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.Name, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.ModFolderPath, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.Authors, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, List<ModAuthorLocalDatabaseModel>> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.PrimaryAuthor, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.PrimaryCategoryId, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, int> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.WebSiteURL, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.IssuesURL, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.WikiURL, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.ThumbnailUrl, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.DateInstalled, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, DateTime> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.DateUpdated, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, DateTime> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.Status, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, ModStatus> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.InstallSource, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, InstallSource> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.PreferenceReleaseType, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, ProjectFileReleaseType?> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.PreferenceAutoInstallUpdates, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, bool?> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.PreferenceAlternateFile, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, bool?> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.PreferenceIsIgnored, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, bool> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.IsModified, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, bool> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.IsWorkingCopy, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, bool> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.IsFuzzyMatch, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, bool> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.ManifestName, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.LatestFile, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, AddonFileLocalDatabaseModel> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.CategorySection, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, CategorySectionLocalDatabaseModel> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.CategoryIds, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, IEnumerable<int>> opt) => opt.Ignore())
                .ForMember((ModInstanceLocalDatabaseModel dest) => dest.GroupId, (IMemberConfigurationExpression<IModInstance, ModInstanceLocalDatabaseModel, string> opt) => opt.Ignore());
            // Tags convert to the contract model in one direction only; this profile registers no
            // map back from the contract model.
            CreateMap<ModTags, global::FenlaLia.Contract.Mods.Files.ModTagsModel>();
            // Tags map to and from their stored form by name matching on both sides.
            CreateMap<ModTags, ModTagsLocalDatabaseModel>();
            CreateMap<ModTagsLocalDatabaseModel, ModTags>();
            // Category sections are stored by name matching with no ignores.
            CreateMap<CategorySection, CategorySectionLocalDatabaseModel>();
            // On load, Directory is not mapped. A section read from the row keeps its default
            // DirectoryInfo until the caller sets one.
            CreateMap<CategorySectionLocalDatabaseModel, CategorySection>().ForMember((CategorySection dest) => dest.Directory, (IMemberConfigurationExpression<CategorySectionLocalDatabaseModel, CategorySection, DirectoryInfo> opt) => opt.Ignore());
        }
    }
}
