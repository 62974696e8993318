using AutoMapper;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks.Create;
using Dratavo.Domain.Modpacks.Export;

namespace Dratavo.Plugin.Mappers.Profiles;

/// <summary>
/// Maps modpack requests from the client contract onto the domain arguments used to create
/// modpacks.
/// </summary>
internal class ModpackMappingProfile : Profile
{
    public ModpackMappingProfile()
    {
        // Both create and clone requests map to the same CreateModpackArgs, so the type must hold
        // the members both need.
        CreateMap<CreateModpackRequestModel, CreateModpackArgs>();
        CreateMap<CloneModpackRequestModel, CreateModpackArgs>();
        // An export request's selection tree becomes the domain command the export service reads.
        CreateMap<ExportModpackRequestModel, ExportModpackCommand>();
        CreateMap<ExportModpackItemModel, ExportModpackItem>();
    }
}
