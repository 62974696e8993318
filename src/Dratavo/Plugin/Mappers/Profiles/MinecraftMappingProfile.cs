/*
 * Builds AutoMapper maps between the server contract Minecraft mod loader types and their domain
 * counterparts, plus same-type maps for loader enums and game version models. Only the
 * server-to-domain version map changes data: it passes LibrariesInstallLocation through
 * ToForwardSlashSeparators. The domain-to-server map copies members unchanged.
 */
using AutoMapper;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Minecraft.Version;
using Dratavo.Extensions;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// The automapper profile responsible for creating automapped
    /// object maps for converting server contract models to and from
    /// mod loader and game version objects.
    /// </summary>
    public class MinecraftMappingProfile : Profile
    {
        /// <summary>
        /// Constructs the maps required at object construction.
        /// </summary>
        public MinecraftMappingProfile()
        {
            // No member is configured here, so index members are matched by name.
            CreateMap<Dratavo.Server.Contract.Minecraft.MinecraftModLoaderIndex, Dratavo.Domain.Minecraft.ModLoader.MinecraftModLoaderIndex>();
            // Incoming install locations are normalised by the ToForwardSlashSeparators extension
            // before they reach the domain object.
            CreateMap<Dratavo.Server.Contract.Minecraft.MinecraftModLoaderVersion, Dratavo.Domain.Minecraft.ModLoader.MinecraftModLoaderVersion>()
                .ForMember(dest => dest.LibrariesInstallLocation, opt => opt.MapFrom(src => src.LibrariesInstallLocation.ToForwardSlashSeparators()));
            // The reverse map does no path rewriting. A value normalised on the way in goes back
            // to the server in its normalised form.
            CreateMap<Domain.Minecraft.ModLoader.MinecraftModLoaderVersion, Dratavo.Server.Contract.Minecraft.MinecraftModLoaderVersion>();
            // Same-type maps let AutoMapper copy these enum values unchanged wherever they appear
            // as members of mapped objects.
            CreateMap<Dratavo.Domain.Minecraft.ModLoader.ModLoaderType, Dratavo.Domain.Minecraft.ModLoader.ModLoaderType>();
            CreateMap<Domain.Minecraft.ModLoader.ModLoaderType, Dratavo.Domain.Minecraft.ModLoader.ModLoaderType>();
            CreateMap<Dratavo.Domain.Minecraft.ModLoader.ModLoaderInstallMethod, Dratavo.Domain.Minecraft.ModLoader.ModLoaderInstallMethod>();
            CreateMap<Domain.Minecraft.ModLoader.ModLoaderInstallMethod, Dratavo.Domain.Minecraft.ModLoader.ModLoaderInstallMethod>();
            // Game version models and their status enums map onto themselves, member by member, by
            // name.
            CreateMap<Dratavo.Domain.Minecraft.Version.MinecraftGameVersion, Dratavo.Domain.Minecraft.Version.MinecraftGameVersion>();
            CreateMap<Dratavo.Domain.Minecraft.Version.GameVersionStatus, Dratavo.Domain.Minecraft.Version.GameVersionStatus>();
            CreateMap<Dratavo.Domain.Minecraft.Version.GameVersionTypeStatus, Dratavo.Domain.Minecraft.Version.GameVersionTypeStatus>();
        }
    }
}
