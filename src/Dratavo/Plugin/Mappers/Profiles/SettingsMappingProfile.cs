/*
 * Declares AutoMapper conversions from contract settings types to their domain equivalents. These
 * cover global, addon, game, Minecraft and initialization settings. Each pair is one-directional,
 * from contract to domain. Members are matched by name. When a mapped type contains a member of
 * another type listed here, AutoMapper converts that member through its own map.
 */
using AutoMapper;
using Dratavo.Domain.Projects.Files;
using System;
using Client = FenlaLia.Contract;

namespace Dratavo.Plugin.Mappers.Profiles
{
    using Domain = Dratavo.Domain.Settings;
    internal class SettingsMappingProfile : Profile
    {
        public SettingsMappingProfile() : base()
        {
            //model to domain
            CreateMap<Client.Settings.Global.PrioritySettings, Domain.Global.PrioritySettings>().ConstructUsing(src => new Domain.Global.PrioritySettings(src.GameID, src.Guid));
            CreateMap<Client.Settings.Global.UserClientInfo, Domain.Global.UserClientInfo>();
            CreateMap<Client.Settings.Global.PhasingSettings, Domain.Global.PhasingSettings>();
            CreateMap<Client.Settings.Global.CommunicationSettings, Domain.Global.CommunicationSettings>();
            CreateMap<Client.Settings.Global.AppProperties, Domain.Global.AppProperties>();
            CreateMap<Client.Settings.Global.AdvancedSettings, Domain.Global.AdvancedSettings>();
            CreateMap<Client.Settings.Global.CacheSettings, Domain.Global.CacheSettings>();
            CreateMap<Client.Settings.Global.GlobalSettings, Domain.Global.GlobalSettings>();
            // The contract's addon settings feed the domain ModSettings type. Only members with
            // matching names are copied.
            CreateMap<Client.Settings.Addons.AddonsSettings, Domain.ModSettings>();
            CreateMap<Client.Settings.GameSettings, Domain.GameSettings>();
            CreateMap<Client.Settings.Minecraft.MinecraftLauncherDownloadUrls, Domain.Minecraft.MinecraftLauncherDownloadUrls>();
            CreateMap<Client.Settings.Minecraft.MinecraftLauncherOverride, Domain.Minecraft.MinecraftLauncherOverride>();
            CreateMap<Client.Settings.Minecraft.MinecraftPreferredReleaseOption, Domain.Minecraft.MinecraftPreferredReleaseOption>();
            CreateMap<Client.Settings.Minecraft.MinecraftModpackOptions, Domain.Minecraft.MinecraftModpackOptions>();
            CreateMap<Client.Settings.Minecraft.MinecraftSettings, Domain.Minecraft.MinecraftSettings>();
            // Like the other maps here, there is no domain-to-contract direction; converting back
            // would need its own CreateMap.
            CreateMap<Client.Settings.InitializationSettings, Domain.InitializationSettings>();
        }
    }
}
