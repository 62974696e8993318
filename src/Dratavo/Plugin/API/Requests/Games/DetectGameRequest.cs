/*
 * Holds a numeric game id and a path to check for that game, plus the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Games;

internal class DetectGameRequest : ApiRequestBase
{
    internal DetectGameRequest(int gameID, string path, Action<object> callback) : base(callback)
    {
        GameID = gameID;
        Path = path;
    }

    public int GameID { get; }
    public string Path { get; }
}
