/*
 * Holds the instance, mod and file ids for an update, plus an extra object that is stored untyped.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Mods;

internal class UpdateModRequest : ApiRequestBase
{
    internal UpdateModRequest(string gameInstanceId, int modID, int fileID, object extra, Action<object> callback)
        : base(callback)
    {
        GameInstanceID = gameInstanceId;
        ModID = modID;
        FileID = fileID;
        Extra = extra;
    }

    public string GameInstanceID { get; }
    public int ModID { get; }
    public int FileID { get; }
    public object Extra { get; }
}
