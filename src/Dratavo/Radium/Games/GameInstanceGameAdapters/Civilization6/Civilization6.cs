/*
 * Adapts a game instance of one game ID by working out, from its install path, which launcher
 * installed it, then using that launcher to choose a display name and a mod folder. A
 * parameterless prototype makes per-instance adapters through Clone, each wrapping a default
 * adapter. Init only sets the launcher, while InitAfterCreation also renames the instance, so the
 * launcher must be set before the name is built. Section calculation asks the default adapter for
 * sections, then overwrites every section's path and directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;
using Dratavo.Radium.Core;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games;
using Dratavo.Radium.Games.Steam;

namespace Dratavo.Radium.Games.GameInstanceGameAdapters.Civilization6
{
    internal class GameInstanceGameAdapterCiv6 : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
    {
        private Launcher _launcher;
        /// <summary>
        /// Unknown has no entry, so for it both the naming and path lookups fall back to the
        /// take-two name and the default mod path.
        /// </summary>
        private static Dictionary<Launcher, LauncherInfo> kLaunchersInfo = new Dictionary<Launcher, LauncherInfo>()
        {
            { Launcher.TakeTwo, new LauncherInfo() { name = Dratavo.Radium.Games.Constants.kTakeTwo,  path = Constants.kModPathDefault } },
            { Launcher.Epic, new LauncherInfo() { name = Dratavo.Radium.Games.Constants.kEpic, path = Constants.kModPathEpic } },
            { Launcher.Steam, new LauncherInfo() {  name = SteamConstants.kSteam, path = Constants.kModPathDefault } },
        };
        
        public IClonableGameInstanceGameAdapter CreatePrototype()
        {
            return new GameInstanceGameAdapterCiv6();
        }
        public int GameId => Constants.kCiv6GameID;

        public IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
        {
            return new GameInstanceGameAdapterCiv6(gameInstance, defaultAdapter);
        }

        /// <summary>
        /// Builds the prototype with no instance and no default adapter; GetLauncherType turns the
        /// null instance into Unknown instead of throwing.
        /// </summary>
        public GameInstanceGameAdapterCiv6() : base(null, null) { }

        private GameInstanceGameAdapterCiv6(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter) : base(gameInstance, defaultAdapter)
        {

        }

        public override void Init()
        {
            SetLauncherType();
        }

        public override void InitAfterCreation()
        {
            SetLauncherType();
            OverrideGameName();
        }

        public override List<CategorySection> CalculateGameSections()
        {
            List<CategorySection> sections = _defaultAdapter.CalculateGameSections();
            OverrideCategorySectionPaths(sections);
            return sections;
        }
        private void SetLauncherType()
        {
            _launcher = GetLauncherType(_gameInstance);
        }

        /// <summary>
        /// Matching is a case-insensitive substring search, and Steam is checked before Epic. Any
        /// non-null path matching neither hint counts as TakeTwo, so only a null instance or a null
        /// path yields Unknown.
        /// </summary>
        private static Launcher GetLauncherType(IGameInstance gameInstance)
        {

            string? installPath = gameInstance?.InstallPath;
            if (installPath == null)
            {
                return Launcher.Unknown;
            }
            string installPathLow = installPath.ToLower();
            if (installPathLow.Contains(Constants.kSteamGameFolderHint.ToLower()))
            {
                return Launcher.Steam;
            }
            if (installPathLow.Contains(Constants.kEpicGameFolderHint.ToLower()))
            {
                return Launcher.Epic;
            }
            
            return Launcher.TakeTwo;
        }

        private void OverrideGameName()
        {
            // Counting and renaming happen while holding the instance's lock, so other code
            // locking the same instance cannot run between the two steps.
            lock (_gameInstance)
            {
                int count = GetExistingInstancesWithLauncherCount(_launcher);
                _gameInstance.Name = GetInstanceName(count);
            }
        }

        /// <summary>
        /// The current instance is included in the count if the repository already holds it,
        /// because the filter only checks the game type and the launcher.
        /// </summary>
        private int GetExistingInstancesWithLauncherCount(Launcher launcher)
        {
            return BadServiceLocator.Instance.GameInstanceRepository.GetAll().ToArray().Count((p) =>
            {
                if (p.GameTypeID != _gameInstance.GameTypeID)
                {
                    return false;
                }
                if (GetLauncherType(p) != launcher)
                {
                    return false;
                }
                return true;
            });
        }

        private string GetInstanceName(int sameLauncherInstancesCount)
        {
            string base_name = Dratavo.Radium.Games.Constants.kTakeTwo;
            if (kLaunchersInfo.ContainsKey(_launcher))
            {
                base_name = kLaunchersInfo[_launcher].name;
            }
            // For example, a count of 0 gives the bare base name, while a count of 2 gives the
            // base name followed by " 3".
            if (sameLauncherInstancesCount < 1)
            {
                return base_name;
            }
            return string.Format("{0} {1}", base_name, sameLauncherInstancesCount + 1);
        }

        private void OverrideCategorySectionPaths(List<CategorySection> sections)
        {
            string path = Constants.kModPathDefault;
            if (kLaunchersInfo.ContainsKey(_launcher))
            {
                path = kLaunchersInfo[_launcher].path;
            }
            foreach (CategorySection section in sections)
            {
                section.Path = path;
                // When the launcher is Unknown, the install path passed here is null.
                section.SetDirectory(_gameInstance.InstallPath);
            }
        }
        private enum Launcher
        {
            /// <summary>
            /// Unknown is zero, which is also the value of _launcher before SetLauncherType runs.
            /// </summary>
            Unknown = 0, TakeTwo = 1, Steam = 2, Epic = 3,
        }
    }

    internal class LauncherInfo
    {
        public string name;
        public string path;
    }


    internal class Constants
    {
        public static readonly int kCiv6GameID = 727;
        public static readonly string kSteamGameFolderHint = @"Binaries\Win64Steam";
        public static readonly string kEpicGameFolderHint = @"Binaries\Win64EOS";

        public static readonly string kModPathBase = @"%MYDOCUMENTS%\My Games\Sid Meier's Civilization VI";
        public static readonly string kModPathDefault = kModPathBase + @"\Mods";
        /// <summary>
        /// Epic installs keep mods in a sibling documents folder whose name has " (Epic)" appended
        /// before \Mods.
        /// </summary>
        public static readonly string kModPathEpic = kModPathBase + @" (Epic)\Mods";

    }
}
