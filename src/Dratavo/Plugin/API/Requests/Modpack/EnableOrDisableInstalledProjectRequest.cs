/*
 * Holds the ids that locate one installed project: the game as an int, the modpack as a string and
 * the project as an int. It also holds the desired enabled state, which the handler passes through
 * unchanged.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Modpack;

internal class EnableOrDisableInstalledProjectRequest : ApiRequestBase
{
    internal EnableOrDisableInstalledProjectRequest(int gameId, string modpackId, int projectId, bool enabled, Action<object> callback) : base(callback)
    {
        GameId = gameId;
        ModpackId = modpackId;
        ProjectId = projectId;
        Enabled = enabled;
    }
    public int GameId { get; }
    public string ModpackId { get; }
    public int ProjectId { get; }
    public bool Enabled { get; }
}
