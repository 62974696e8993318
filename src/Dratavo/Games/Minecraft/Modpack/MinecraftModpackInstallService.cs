/*
 * Creates a new Minecraft profile by building a profile install task and queuing it on the
 * Minecraft install task manager. CreateModpackAsync resolves the optional mod loader name against
 * the repository's cached index, fetches the full loader version, maps any requested mods to
 * domain project versions, and returns the task's CustomProfileId as a string once the task is
 * queued.
 */
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Modpacks.Create;
using Dratavo.Games.Minecraft.InstallTasks;
using Dratavo.Radium.InstallManagement;
using Dratavo.Common.Extensions;
using Dratavo.Domain.Events.Projects;
using Dratavo.Model.Mapping;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Games.Minecraft.Modpack
{
    public class MinecraftModpackInstallService : IMinecraftModpackInstallService
    {
        private IMinecraftInstallTaskFactory _minecraftInstallTaskFactory;
        private readonly IModLoaderRepository _modLoaderRepository;
        private readonly IModelMapper _modelMapper;
        private InstallTaskManager _gameInstanceInstallTaskManager;

        public MinecraftModpackInstallService(IMinecraftInstallTaskFactory minecraftInstallTaskFactory, IInstallTaskManagerProvider installTaskManagerProvider, IModLoaderRepository modLoaderRepository, IModelMapper modelMapper)
        {
            _minecraftInstallTaskFactory = minecraftInstallTaskFactory;
            _modLoaderRepository = modLoaderRepository;
            _modelMapper = modelMapper;
            _gameInstanceInstallTaskManager = installTaskManagerProvider.MinecraftInstallTaskManager;
        }

        public async Task<string> CreateModpackAsync(CreateModpackArgs args)
        {
            MinecraftModLoaderIndex? modLoaderVersionData = null;
            // An empty loader name means vanilla: the index stays null, and GetModLoaderAsync then
            // returns null.
            if (!args.ModloaderVersionString.IsNullOrEmpty())
            {
                // The match is exact on Name; a name absent from the cache fails at once rather
                // than creating a profile without a loader.
                modLoaderVersionData = (await _modLoaderRepository.GetCollectionAsync()).Values
                    .FirstOrDefault(m => m.Name == args.ModloaderVersionString);

                if (modLoaderVersionData == null)
                {
                    throw new System.Exception($"Modloader version {args.ModloaderVersionString} does not exist.");
                }
            }

            // The first argument is passed as null, and mods are mapped to a ProjectVersion array
            // only when given, otherwise null is passed.
            var task = _minecraftInstallTaskFactory.CreateProfileInstallTask(null, args.Name, args.GameVersion,
                await _modLoaderRepository.GetModLoaderAsync(modLoaderVersionData), profileImagePath: args.ProfileImagePath, groupId: args.GroupId,
                projectsVersionsToInstall: args.ModsToInstall != null ? _modelMapper.Map<Dratavo.Domain.Projects.ProjectVersion[]>(args.ModsToInstall) : null,
                installSource: args.InstallSource);

            _gameInstanceInstallTaskManager.Enqueue(task);

            return task.CustomProfileId.ToString();
        }
    }
}
