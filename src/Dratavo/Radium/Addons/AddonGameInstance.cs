/*
 * Supplies the game instance type used for non-Minecraft addon games. RegisterType registers a
 * factory for this type under the game IDs reported by the game repository. Both constructors take
 * the addon install task manager from the service locator. The class reports addon sync as
 * supported, defers path validity to the game, and builds addon instances through its two factory
 * overrides. With MemberSerialization.OptIn, JSON covers only members marked for it.
 */
using Dratavo.Radium.Core;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Extensions;
using Dratavo.Radium.Games;
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Common;
using Newtonsoft.Json;
using Autofac;

namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// A game instance responsible for managing Addons of non-Minecraft games
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    [JsonObject(MemberSerialization.OptIn)]
    public class AddonGameInstance : GameInstance<AddonGameInstance, AddonInstance, GameInstanceLocalDatabaseModel<ModInstanceLocalDatabaseModel>>
    {
        /// <summary>
        /// Sets the same install task manager as the public constructor, so objects built either
        /// way behave alike.
        /// </summary>
        private AddonGameInstance()
        {
            _installTaskManager = BadServiceLocator.Instance.InstallTaskManagerProvider.AddonInstallTaskManager;
        }

        public AddonGameInstance(int gameTypeID, string name, string installPath) : base(gameTypeID, name, installPath)
        {
            _installTaskManager = BadServiceLocator.Instance.InstallTaskManagerProvider.AddonInstallTaskManager;
        }

        public static void RegisterType()
        {
            // ToArray copies the game ID list now, so IDs added to the repository later are not
            // registered.
            BadServiceLocator.Instance.GameInstanceRepository.RegisterGameType(typeof(AddonGameInstance), (id, name, path) => new AddonGameInstance(id, name, path), BadServiceLocator.Instance.GameRepository.NonMinecraftAddonGameIDs.ToArray());
        }

        public override bool SupportsAddonSync => true;

        public override bool DetermineIsValid()
        {
            return Game.IsValidGamePath(InstallPath);
        }

        /// <summary>
        /// Copies the ModID of every installed mod into a new list on each access, keeping any
        /// duplicates.
        /// </summary>
        public override IEnumerable<int> ReservedAddonIds => InstalledMods.Select((AddonInstance a) => a.ModID).ToList();

        public override AddonInstance CreateAddonInstance(int addonID, ProjectFile file)
        {
            return new AddonInstance(addonID, file, this, null, null, false, default(ProjectSourceType));
        }

        public override AddonInstance CreateLocalModInstance(ProjectFile file, string thumbnailUrl, IEnumerable<ModTags> tags, string name, string modFolderPath, Guid? modGuid = null, string author = null, bool isEnabled = true)
        {
            // A null modGuid is replaced by Guid.Empty before the arguments go to AddonInstance in
            // its own parameter order.
            return new AddonInstance(file, this, thumbnailUrl, tags, modGuid ?? Guid.Empty, modFolderPath, name, author, isEnabled);
        }
    }
}
