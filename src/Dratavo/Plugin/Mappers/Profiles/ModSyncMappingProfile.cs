/*
 * Registers AutoMapper maps between the sync server contract types and the domain sync types.
 * Results, game instances and computers map from contract to domain, transactions map from domain
 * to contract, and synced addons map both ways.
 */
using AutoMapper;
using Dratavo.Server.Contract.ModSync;

namespace Dratavo.Plugin.Mappers.Profiles;

internal class ModSyncMappingProfile : Profile
{
    public ModSyncMappingProfile()
    {
        CreateMap<CreateSyncGroupResult, Dratavo.Domain.ModSync.CreateSyncGroupResult>();
        CreateMap<SyncedGameInstance, Dratavo.Domain.ModSync.SyncedGameInstance>();
        CreateMap<SyncedAddon, Dratavo.Domain.ModSync.SyncedAddon>();
        CreateMap<Dratavo.Domain.ModSync.SyncTransaction, SyncTransaction>();
        CreateMap<SyncedComputer, Dratavo.Domain.ModSync.SyncedComputer>();
        CreateMap<Dratavo.Domain.ModSync.SyncedAddon, SyncedAddon>();
    }
}
