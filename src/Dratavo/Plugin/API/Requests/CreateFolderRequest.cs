/*
 * Holds the folder path to create and the callback that receives the result.
 */
using System;

namespace Dratavo.Plugin.API.Requests;

internal class CreateFolderRequest : ApiRequestBase
{
    internal CreateFolderRequest(string folder, Action<object> callback)
        : base(callback)
    {
        Folder = folder;
    }

    public string Folder { get; }
}
