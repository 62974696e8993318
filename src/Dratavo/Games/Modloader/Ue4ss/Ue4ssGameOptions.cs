using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Domain.Games;

namespace Dratavo.Games.Modloader.Ue4ss;

/// <summary>
/// How one game is modded through the UE4SS loader: where UE4SS goes, which mod categories need
/// it installed first and which get a mods.txt entry.
/// </summary>
public sealed class Ue4ssGameOptions
{
    public GameId GameId { get; }
    /// <summary>
    /// The game's folder that holds Binaries/Win64, relative to the install path.
    /// </summary>
    public string Ue4ssRoot { get; }
    public Ue4ssLayout Layout { get; }
    /// <summary>
    /// Category class ids whose projects install UE4SS first.
    /// </summary>
    public IReadOnlyCollection<int> NeedsUe4ssCategoryClassIds { get; }
    /// <summary>
    /// Category class ids whose modules are enabled in mods.txt.
    /// </summary>
    public IReadOnlyCollection<int> ModsTxtEntryCategoryClassIds { get; }
    /// <summary>
    /// Null for the UE4SS release that the management service downloads by default.
    /// </summary>
    public string DownloadUrl { get; }
    public string FallbackUrl { get; }
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> SettingsOverrides { get; }

    public Ue4ssGameOptions(GameId gameId,
                            string ue4ssRoot,
                            Ue4ssLayout layout,
                            IEnumerable<int> needsUe4ssCategoryClassIds,
                            IEnumerable<int> modsTxtEntryCategoryClassIds,
                            string downloadUrl = null,
                            string fallbackUrl = null,
                            IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> settingsOverrides = null)
    {
        if (ue4ssRoot == null) throw new ArgumentNullException(nameof(ue4ssRoot));

        GameId = gameId;
        Ue4ssRoot = ue4ssRoot;
        Layout = layout;
        NeedsUe4ssCategoryClassIds = (needsUe4ssCategoryClassIds ?? Array.Empty<int>()).ToArray();
        ModsTxtEntryCategoryClassIds = (modsTxtEntryCategoryClassIds ?? Array.Empty<int>()).ToArray();
        DownloadUrl = downloadUrl;
        FallbackUrl = fallbackUrl;
        SettingsOverrides = settingsOverrides;
    }
}
