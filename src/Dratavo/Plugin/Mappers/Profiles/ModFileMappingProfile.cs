/*
 * Registers AutoMapper maps for project file data along three paths: from server contract types
 * into the domain ProjectFile and its parts, from those domain types into local database records,
 * and from the records back into domain types. The constructor builds the three groups and then
 * adds two standalone maps. Nested types such as dependencies, modules, sortable game versions and
 * hashes each get their own map. AutoMapper uses that map whenever a parent's member holds that
 * type.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using FenlaLia.Contract.Mods.Files;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Download;
using Dratavo.Domain.Projects.Files.Integrity;
using Dratavo.Model.Mapping;
using Dratavo.Radium.Addons;
using Dratavo.Server.Contract.Mods.Files;
using System;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// <see cref="Profile"/> to use when mapping between different representations of <see cref="ProjectFile"/>.
    /// </summary>
    internal class ModFileMappingProfile : Profile
    {
        public ModFileMappingProfile()
        {
            CreateMappingFromServerContractModel();
            CreateMappingsToLocalDatabaseModel();
            CreateMappingsFromLocalDatabaseModel();

            CreateMap<Domain.Projects.Files.ModFileModule, AddonFileModuleModel>();
            // The server and the domain each define a DownloadDetails type, so both sides are
            // written with their namespaces. Members are matched by name only.
            CreateMap<Server.Contract.Mods.Files.DownloadDetails, Dratavo.Domain.Projects.Files.Download.DownloadDetails>();
        }

        private void CreateMappingFromServerContractModel()
        {
            // Members whose server names differ from the domain names are mapped explicitly. The
            // four ignored members are not filled from server data and keep whatever a new
            // ProjectFile starts with. Any member not listed here is copied only when its name
            // matches on both sides.
            CreateMap<ModFile, ProjectFile>()
                .ForMember(dest => dest.PackageFingerprint, opt => opt.MapFrom(src => src.FileFingerprint))
                .ForMember(dest => dest.GameVersion, opt => opt.MapFrom(src => src.GameVersions))
                .ForMember(dest => dest.SortableGameVersion, opt => opt.MapFrom(src => src.SortableGameVersions))
                .ForMember(dest => dest.ProjectStatus, opt => opt.MapFrom(src => src.FileStatus))                
                .ForMember(dest => dest.ProjectId, opt => opt.MapFrom(src => src.ModId))
                .ForMember(dest => dest.ServerPackFileId, opt => opt.MapFrom(src => src.ServerPackFileId))
                .ForMember(dest => dest.IsAlternate, opt => opt.MapFrom(src => src.ExposeAsAlternative))
                .ForMember(dest => dest.FileNameOnDisk, opt => opt.Ignore())
                .ForMember(dest => dest.RestrictProjectFileAccess, opt => opt.Ignore())
                .ForMember(dest => dest.IsCompatibleWithClient, opt => opt.Ignore())
                .ForMember(dest => dest.InstallMetadata, opt => opt.Ignore());

            // The server calls the target mod ModId and the relation RelationType; the domain
            // names for these are AddonId and Type.
            CreateMap<Server.Contract.Mods.Files.ModFileDependency, Domain.Projects.Files.ModFileDependency>()
                .ForMember(dest => dest.AddonId, opt => opt.MapFrom(src => src.ModId))
                .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.RelationType));

            // The server's Name becomes Foldername. InvalidFingerprint is not set from server
            // data, so it keeps the default of a new ModFileModule.
            CreateMap<Server.Contract.Mods.Files.ModFileModule, Domain.Projects.Files.ModFileModule>()
                .ForMember(dest => dest.Foldername, opt => opt.MapFrom(src => src.Name))
                .ForMember(dest => dest.InvalidFingerprint, opt => opt.Ignore());

            CreateMap<Server.Contract.Mods.Files.SortableGameVersion, Domain.Projects.Files.SortableGameVersion>();


            // The server's Algo value becomes the domain Type.
            CreateMap<Hash, FileHash>()
                .ForMember(dest => dest.Type, opt => opt.MapFrom(src => src.Algo));
        }

        /// <summary>
        /// Domain-to-record maps rely only on matching member names. A property renamed on one side
        /// stops being copied unless a ForMember is added for it.
        /// </summary>
        private void CreateMappingsToLocalDatabaseModel()
        {
            CreateMap<ProjectFile, AddonFileLocalDatabaseModel>();
            CreateMap<Domain.Projects.Files.ModFileDependency, AddonFileDependencyLocalDatabaseModel>();
            CreateMap<Domain.Projects.Files.ModFileModule, AddonFileModuleLocalDatabaseModel>();
            CreateMap<Domain.Projects.Files.SortableGameVersion, SortableGameVersionLocalDatabaseModel>();
            CreateMap<FileHash, FileHashLocalDatabaseModel>();
        }

        private void CreateMappingsFromLocalDatabaseModel()
        {
            // These maps mirror the record maps above, so stored files can be read back into
            // ProjectFile and its nested parts. They have the same name-matching rule.
            CreateMap<AddonFileLocalDatabaseModel, ProjectFile>();
            CreateMap<AddonFileDependencyLocalDatabaseModel, Dratavo.Domain.Projects.Files.ModFileDependency>();
            CreateMap<AddonFileModuleLocalDatabaseModel, Dratavo.Domain.Projects.Files.ModFileModule>();
            CreateMap<SortableGameVersionLocalDatabaseModel, Dratavo.Domain.Projects.Files.SortableGameVersion>();
            CreateMap<FileHashLocalDatabaseModel, Dratavo.Domain.Projects.Files.FileHash>();
        }
    }
}
