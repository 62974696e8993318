/*
 * Holds a file system path to detect a game from, plus the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Games;

internal class AddGameFromPathRequest : ApiRequestBase
{
    internal AddGameFromPathRequest(string path, Action<object> callback) : base(callback)
    {
        Path = path;
    }

    public string Path { get; }
}
