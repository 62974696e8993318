using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Games.Specifications
{
    /// <summary>
    /// Exposes game-wide constants that are specific to each game.
    /// </summary>
    public interface IGameSpecifications
    {
        /// <summary>
        /// Whether files of zero length are fingerprinted too, instead of being skipped.
        /// </summary>
        bool ShouldFingerprintEmptyFiles { get; }

        /// <summary>
        /// If a DependencyType is specified as "anyFile",
        /// does the scanner have to find exactly that file?
        /// Minecraft does not want to discover anything, the addons
        /// can be anywhere in the "mods" folder. The blocks games require
        /// the correct naming, otherwise it won't launch.
        /// </summary>
        bool ShouldAllowAnyDependencyFile { get; }

        /// <summary>
        /// Should mod installation fail when a mod is missing a dependency?
        /// This should be set to true for most games.
        /// Minecraft can't install the prerequisite mods it needs,
        /// since they can be in many places and no info is provided 
        /// on how to find them. Also, the details window will provide that info.
        /// </summary>
        bool ShouldFailOnMissingDependency { get; }

        /// <summary>
        /// If InstallManifest does not specify a RelativePath, where should ModPacks go to?.
        /// E.g. Minecraft is "mods"
        /// </summary>
        string DefaultContentFolderName { get; }

        /// <summary>
        /// This doubles as a check for printing errors in Project Entity.
        /// This property can be overriden for a game, e.g., Minecraft, where they will not be supported.
        /// This is because for those unsupported games, the packagers will return null.
        /// If we allow installing a project for those games, when trying to install them the Pack method will throw an error
        /// while the project will be added to the installed projects. This isn't expected. That's why this bool is in place.
        /// </summary>
        bool SupportsDeltaDiffs { get; }
        /// <summary>
        /// Selects how corruption is detected for this game. The value comes from
        /// CorruptionCheckMethod.
        /// </summary>
        CorruptionCheckMethod CorruptionCheckMethod { get; }
        /// <summary>
        /// Whether this game's projects can be browsed file by file.
        /// </summary>
        bool SupportsBrowseByFile { get; }
        /// <summary>
        /// Game sections with this ids should not check files for modification.
        /// Minecraft saves should not be ckecked for modifications. It would be much
        /// slower to quick fix/repair a Minecraft project, and it will not bring any benefit.
        /// </summary>
        int[] ExcludedModifiedCheckSectionIds { get; }
        /// <summary>
        /// Finer-grained than ExcludedModifiedCheckSectionIds. It decides for one section and
        /// module pair whether modification is checked.
        /// </summary>
        bool ShouldCheckModuleForModification(CategorySection section, ModFileModule module);
    }
}
