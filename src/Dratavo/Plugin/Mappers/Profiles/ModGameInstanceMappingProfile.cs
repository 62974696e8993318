/*
 * Converts game instances in both directions between the stored record, whose type argument is the
 * mod instance record, and AddonGameInstance. Only the identifier and the game type identifier are
 * renamed. All other members pass across by matching name.
 */
using AutoMapper;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games;
using System;

namespace Dratavo.Plugin.Mappers.Profiles
{
    public class ModGameInstanceMappingProfile : Profile
    {
        public ModGameInstanceMappingProfile()
        {

            // Reading a record fills the two renamed ids and any name-matched members. Each
            // ignored member is left at whatever a new AddonGameInstance sets, because the record
            // supplies nothing for it.
            CreateMap<GameInstanceLocalDatabaseModel<ModInstanceLocalDatabaseModel>, Dratavo.Radium.Addons.AddonGameInstance>()
                .ForMember(dest => dest.Guid, opt => opt.MapFrom(src => src.ID))
                .ForMember(dest => dest.GameTypeID, opt => opt.MapFrom(src => src.GameID))
                .ForMember(dest => dest.ReservedAddonIds, opt => opt.Ignore())
                .ForMember(dest => dest.BaseModLoader, opt => opt.Ignore())
                .ForMember(dest => dest.Sections, opt => opt.Ignore())
                .ForMember(dest => dest.InstallToken, opt => opt.Ignore())
                .ForMember(dest => dest.PendingProjectUpdates, opt => opt.Ignore())
                .ForMember(dest => dest.ScanStatus, opt => opt.Ignore())
                .ForMember(dest => dest.IsExternalInstallActive, opt => opt.Ignore())
                .ForMember(dest => dest.RaisesLagunaEvents, opt => opt.Ignore())
                .ForMember(dest => dest.HasSufficientPermissions, opt => opt.Ignore())
                .ForMember(dest => dest.ProfileImagePath, opt => opt.Ignore())
                .ForMember(dest => dest.InstalledModIDs, opt => opt.Ignore())
                .ForMember(dest => dest.CachedScanResults, opt => opt.Ignore())
                .ForMember(dest => dest.InstallSource, opt => opt.Ignore());

            // Writing back needs no Ignore list. The extra AddonGameInstance members are only on
            // the source side, so they are simply not read.
            CreateMap<AddonGameInstance, GameInstanceLocalDatabaseModel<ModInstanceLocalDatabaseModel>>()
                .ForMember(dest => dest.ID, opt => opt.MapFrom(src => src.Guid))
                .ForMember(dest => dest.GameID, opt => opt.MapFrom(src => src.GameTypeID));
        }
    }
}
