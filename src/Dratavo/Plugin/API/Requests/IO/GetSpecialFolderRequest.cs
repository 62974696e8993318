/*
 * Request for a special folder selected by a FolderType value, carried with the callback.
 * FolderType comes from Dratavo.Domain.IO.
 */
using Dratavo.Domain.IO;
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class GetSpecialFolderRequest : ApiRequestBase
    {
        internal GetSpecialFolderRequest(FolderType folderType, Action<object> callback) : base(callback)
        {
            FolderType = folderType;
        }

        public FolderType FolderType { get; }
    }
}
