/*
 * Registers AutoMapper maps for mod authors: first from the server contract type to the domain
 * type, then from the domain type to the client model.
 */
using AutoMapper;

using FenlaLia.Contract.Mods;
using Dratavo.Server.Contract.Mods;
using Dratavo.Domain.Mods;

namespace Dratavo.Plugin.Mappers.Profiles;

internal class ModMappingProfile : Profile
{
    public ModMappingProfile()
    {
        CreateMap<Server.Contract.Mods.ModAuthor, Domain.Mods.ModAuthor>();
        CreateMap<Domain.Mods.ModAuthor, ModAuthorModel>();
    }
}
