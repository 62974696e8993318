/*
 * Redirects game category sections to folders under the game's install path. The parameterless
 * instance is only a prototype. Clone creates the working adapter, bound to a game instance and to
 * the default adapter whose sections it rewrites.
 */
namespace Dratavo.Games.Subnautica2;

using Dratavo.Games.Subnautica2.Specifications;
using Domain.Games;
using Radium;
using Radium.Extensions;
using Radium.Games.GameInstanceGameAdapters;
using System.Collections.Generic;
using System.IO;

internal class GameInstanceGameAdapterSubnautica2 : GameInstanceGameAdapter, IClonableGameInstanceGameAdapter
{
    public int GameId => (int)Dratavo.Domain.Games.GameId.Subnautica2;

    public override bool IsUsingModdingFolder => true;

    public IClonableGameInstanceGameAdapter CreatePrototype()
    {
        return new GameInstanceGameAdapterSubnautica2();
    }

    public IGameInstanceGameAdapter Clone(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
    {
        return new GameInstanceGameAdapterSubnautica2(gameInstance, defaultAdapter);
    }

    /// <summary>
    /// The prototype passes null for both the game instance and the default adapter, so only
    /// adapters made by Clone can compute sections.
    /// </summary>
    public GameInstanceGameAdapterSubnautica2()
        : base(null, null)
    {
    }

    private GameInstanceGameAdapterSubnautica2(IGameInstance gameInstance, IGameInstanceGameAdapter defaultAdapter)
        : base(gameInstance, defaultAdapter)
    {
    }

    public override List<CategorySection> CalculateGameSections()
    {
        // Sections come from the default adapter and are then changed in place before they are
        // returned.
        var result = _defaultAdapter.CalculateGameSections();
        OverrideCategorySectionPaths(result);
        return result;
    }

    /// <summary>
    /// Every section is forced to the Folder package type, and its Path and directory are both set
    /// to the same absolute folder.
    /// </summary>
    private void OverrideCategorySectionPaths(List<CategorySection> sections)
    {
        var rootPath = _gameInstance!.InstallPath;
        foreach (var section in sections)
        {
             var dedicatedTypeModdingFolder = GetDedicatedTypeModdingFolder(section, rootPath);
            section.PackageType = GameSectionPackageMapPackageType.Folder;
            section.Path = dedicatedTypeModdingFolder;
            section.SetDirectory(dedicatedTypeModdingFolder);
        }
    }

    /// <summary>
    /// UE4SSMods sections always go to the fixed UE4SS mods folder under the install root. Other
    /// sections join the root with their existing Path; by Path.Combine rules an already absolute
    /// Path is returned unchanged.
    /// </summary>
    private string GetDedicatedTypeModdingFolder(CategorySection section, string rootPath)
    {
        return section.GameCategoryId switch
        {
            (int)CategoryClasses.UE4SSMods => Path
                .Combine(rootPath, Constants.kUE4SSModsRelativePath),
            _ => Path.Combine(rootPath, section.Path),
        };
    }
}
