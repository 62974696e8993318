/*
 * Builds the one AutoMapper configuration for the plugin by adding a method filter and each
 * mapping profile. MappersModule calls Create once and registers the mapper made from the result.
 */
using AutoMapper;
using Dratavo.Games.Minecraft.Mapping;
using Dratavo.Plugin.Mappers.Profiles;
using Dratavo.Radium.Modpacks.Mapping;

namespace Dratavo.Plugin.Mappers
{
    /// <summary>
    /// Factory for generating AutoMapper configurations
    /// </summary>
    public static class MapperConfigurationFactory
    {
        #region Static Properties

        /// <summary>
        /// Creates a standard <see cref="MapperConfiguration"/> 
        /// </summary>
        /// <returns></returns>
        public static MapperConfiguration Create()
        {
            // The filter keeps any method that is not a private method declared on Enumerable. A
            // public method on Enumerable passes, and so does a private method on any other type;
            // only a method that is both private and declared on Enumerable is skipped.
            return new MapperConfiguration(cfg =>
            {
                // Skip private methods declared on Enumerable
                cfg.ShouldMapMethod = m => m.DeclaringType != typeof(System.Linq.Enumerable) || !m.IsPrivate;

                // AutoMapper creates each profile from its type, and the CreateMap calls in its
                // constructor, such as those in CollectionMappingProfile, become part of this
                // single configuration.
                cfg.AddProfile<GameMappingProfile>();
                cfg.AddProfile<CollectionMappingProfile>();
                cfg.AddProfile<MinecraftMappingProfile>();
                cfg.AddProfile<SettingsMappingProfile>();
                cfg.AddProfile<ModGameInstanceMappingProfile>();
                cfg.AddProfile<MinecraftGameInstanceMappingProfile>();
                cfg.AddProfile<ModpackInstanceMappingProfile>();
                cfg.AddProfile<ModInstanceMappingProfile>();
                cfg.AddProfile<ProjectMappingProfile>();
                cfg.AddProfile<ModFileMappingProfile>();
                cfg.AddProfile<ModSyncMappingProfile>();
                cfg.AddProfile<GamePrerequisiteMappingProfile>();
                cfg.AddProfile<ProjectOperationMappingProfile>();
                cfg.AddProfile<EventMappingProfile>();
                cfg.AddProfile<ModpackMappingProfile>();
                cfg.AddProfile<IOMappingProfile>();                
            });
        }

        #endregion
    }
}
