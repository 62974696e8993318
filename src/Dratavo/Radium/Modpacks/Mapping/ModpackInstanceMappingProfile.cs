/*
 * Registers AutoMapper conversions in both directions between ModpackInstanceLocalDatabaseModel
 * and the ModpackInstance domain object, and between ManifestResource and ProjectToIntallInfo. All
 * maps are declared in the profile constructor, so they exist once AutoMapper's configuration
 * loads this profile, and callers convert through the mapper rather than through anything here.
 * Each direction is a separate CreateMap, so a change to one direction does not carry over to the
 * other.
 */
using AutoMapper;
using Dratavo.Domain.Games;
using Dratavo.Domain.Modpacks;
using Dratavo.Domain.Modpacks.Projects;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Addons;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Modpacks.Mapping
{
   public class ModpackInstanceMappingProfile : Profile
   {
      /// <summary>
      /// Runs once when the profile is added to the mapper configuration; mapping calls made before
      /// that have no map to use.
      /// </summary>
      public ModpackInstanceMappingProfile() : base()
      {
         // Each member is named explicitly, with source and destination names matching one to one.
         // InstalledProjectsByModId is ignored, so a ModpackInstance built from the stored record
         // leaves it at the default its own type gives, and configuration validation does not
         // report it as unmapped.
         CreateMap<ModpackInstanceLocalDatabaseModel, ModpackInstance>()
            .ForMember(dest => dest.Id, (opt) => opt.MapFrom(src => src.Id))
            .ForMember(dest => dest.Name, (opt) => opt.MapFrom(src => src.Name))
            .ForMember(dest => dest.Authors, (opt) => opt.MapFrom(src => src.Authors))
            .ForMember(dest => dest.InstallPath, (opt) => opt.MapFrom(src => src.InstallPath))
            .ForMember(dest => dest.GameId, (opt) => opt.MapFrom(src => src.GameId))
            .ForMember(dest => dest.ProjectId, (opt) => opt.MapFrom(src => src.ProjectId))
            .ForMember(dest => dest.FileId, (opt) => opt.MapFrom(src => src.FileId))
            .ForMember(dest => dest.InstalledFile, (opt) => opt.MapFrom(src => src.InstalledFile))
            .ForMember(dest => dest.LatestFileId, (opt) => opt.MapFrom(src => src.LatestFileId))
            .ForMember(dest => dest.InstalledAddonCount, (opt) => opt.MapFrom(src => src.InstalledAddonCount))
            .ForMember(dest => dest.GameVersionTypeId, (opt) => opt.MapFrom(src => src.GameVersionTypeId))
            .ForMember(dest => dest.CreationDate, (opt) => opt.MapFrom(src => src.CreationDate))
            .ForMember(dest => dest.LastPlayed, (opt) => opt.MapFrom(src => src.LastPlayed))
            .ForMember(dest => dest.PlayedCount, (opt) => opt.MapFrom(src => src.PlayedCount))
            .ForMember(dest => dest.ProfileImagePath, opt => opt.MapFrom(src => src.ProfileImagePath))
            .ForMember(dest => dest.AllowContentManagement, opt => opt.MapFrom(src => src.AllowContentManagement))
            .ForMember(dest => dest.IsUserCreated, opt => opt.MapFrom(src => src.IsUserCreated))
            .ForMember(dest => dest.InstalledProjectsByModId, opt => opt.Ignore());

         // Destination members not listed here fall back to AutoMapper's same-name matching.
         CreateMap<ModpackInstance, ModpackInstanceLocalDatabaseModel>()
          .ForMember(dest => dest.Id, (opt) => opt.MapFrom(src => src.Id))
          .ForMember(dest => dest.Name, (opt) => opt.MapFrom(src => src.Name))
          .ForMember(dest => dest.Authors, (opt) => opt.MapFrom(src => src.Authors))
          .ForMember(dest => dest.InstallPath, (opt) => opt.MapFrom(src => src.InstallPath))
          .ForMember(dest => dest.GameId, (opt) => opt.MapFrom(src => src.GameId))
          .ForMember(dest => dest.ProjectId, (opt) => opt.MapFrom(src => src.ProjectId))
          .ForMember(dest => dest.FileId, (opt) => opt.MapFrom(src => src.FileId))
          .ForMember(dest => dest.InstalledFile, (opt) => opt.MapFrom(src => src.InstalledFile))
          .ForMember(dest => dest.LatestFileId, (opt) => opt.MapFrom(src => src.LatestFileId))
          .ForMember(dest => dest.InstalledAddonCount, (opt) => opt.MapFrom(src => src.InstalledAddonCount))
          .ForMember(dest => dest.GameVersionTypeId, (opt) => opt.MapFrom(src => src.GameVersionTypeId))
          .ForMember(dest => dest.CreationDate, (opt) => opt.MapFrom(src => src.CreationDate))
          .ForMember(dest => dest.PlayedCount, (opt) => opt.MapFrom(src => src.PlayedCount))
          .ForMember(dest => dest.LastPlayed, (opt) => opt.MapFrom(src => src.LastPlayed))
          .ForMember(dest => dest.ProfileImagePath, opt => opt.MapFrom(src => src.ProfileImagePath))
          .ForMember(dest => dest.AllowContentManagement, opt => opt.MapFrom(src => src.AllowContentManagement))
          .ForMember(dest => dest.IsUserCreated, opt => opt.MapFrom(src => src.IsUserCreated));

         // Relies entirely on same-name matching, so a property renamed on either type silently
         // stops being copied.
         CreateMap<ManifestResource, ProjectToIntallInfo>();

         // Required is ignored, so it is never filled from ProjectToIntallInfo; a newly created
         // ManifestResource keeps its default, and mapping onto an existing one keeps its current
         // value.
         CreateMap<ProjectToIntallInfo, ManifestResource>()
            .ForMember(dest => dest.Required, opt => opt.Ignore());
      }
   }
}
