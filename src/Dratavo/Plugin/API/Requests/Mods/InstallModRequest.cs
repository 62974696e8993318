using Dratavo.Domain.Games;

using System;

namespace Dratavo.Plugin.API.Requests.Mods;

internal class InstallModRequest : ApiRequestBase
{
    /// <summary>
    /// Extra is optional and untyped; it carries client-supplied data alongside the mod and file
    /// ids.
    /// </summary>
    internal InstallModRequest(
                    string gameInstanceID,
                    int modID,
                    int fileID,
                    InstallSource installSource,
                    object? extra,
                    Action<object> callback) :
        base(callback)
    {
        GameInstanceID = gameInstanceID;
        ModID = modID;
        FileID = fileID;
        InstallSource = installSource;
        Extra = extra;
    }

    public string GameInstanceID { get; }
    public int ModID { get; }
    public int FileID { get; }

    /// <summary>
    /// Designates where this request to install this file came from (ex. Project Page, Project Details Page)
    /// </summary>
    public InstallSource InstallSource { get; }
    public object? Extra { get; }
}
