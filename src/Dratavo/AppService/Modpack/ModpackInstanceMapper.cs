/*
 * Turns domain modpack instances into contract models, one at a time or as a sequence. The
 * sequence form reuses the single form and drops the nulls it returns. The installed file is
 * mapped by the injected mod file mapper, and the authors are mapped by a private helper.
 */
using System.Collections.Generic;
using System.Linq;
using FenlaLia.Contract.Modpack;
using Dratavo.Domain.Modpacks;
using FenlaLia.Contract.Mods;
using Dratavo.Domain.Projects;
using Dratavo.AppService.Mods;

namespace Dratavo.AppService.Modpack
{
    class ModpackInstanceMapper : IModpackInstanceMapper
    {
        private readonly IModFileMapper _modFileMapper;

        public ModpackInstanceMapper(IModFileMapper modFileMapper)
        {
            _modFileMapper = modFileMapper;
        }

        /// <summary>
        /// This is lazy: nothing is mapped until the result is enumerated. A null element maps to
        /// null and is filtered out, so the output can be shorter than the input.
        /// </summary>
        public IEnumerable<ModpackInstanceModel> Map(IEnumerable<ModpackInstance> modpackInstances)
        {
            return modpackInstances
                .Select(Map)
                .Where(o => o != null);
        }

        public ModpackInstanceModel Map(ModpackInstance modpackInstance)
        {
            if (modpackInstance == null)
                return null;

            // Arguments are positional, so their order must match the model's constructor. Authors
            // are turned into an array here, so the model holds a fixed copy instead of a pending
            // query.
            return new ModpackInstanceModel(
                modpackInstance.Id,
                modpackInstance.Name,
                ToModAuthorsModels(modpackInstance.Authors).ToArray(),
                modpackInstance.InstallPath,
                System.Convert.ToInt32(modpackInstance.GameId),
                modpackInstance.InstalledAddonCount,
                modpackInstance.ProfileImagePath,
                modpackInstance.AllowContentManagement,
                modpackInstance.HasUpdate,
                modpackInstance.ProjectId,
                modpackInstance.FileId,
                _modFileMapper.Map(modpackInstance.InstalledFile),
                modpackInstance.IsUserCreated,
                modpackInstance.GameVersion,
                modpackInstance.CreationDate,
                modpackInstance.LastPlayed,
                modpackInstance.PlayedCount,
                modpackInstance.GroupId,
                modpackInstance.GameVersionTypeId);
        }

        private IEnumerable<ModAuthorModel> ToModAuthorsModels(IEnumerable<ProjectAuthor> modAuthors)
        {
            // Each author keeps only its id and name. A null Authors collection makes Select throw
            // ArgumentNullException.
            return modAuthors.Select(modAuthor => new ModAuthorModel(modAuthor.Id, modAuthor.Name));
        }
    }
}
