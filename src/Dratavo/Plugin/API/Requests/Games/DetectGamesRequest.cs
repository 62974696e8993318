/*
 * Request to run game detection, holding a comprehensive-scan flag and an untyped
 * StorageDrivesJson value, both stored unchanged with the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Games
{
    internal class DetectGamesRequest : ApiRequestBase
    {
        internal DetectGamesRequest(bool isComprehensive, object storageDrivesJson, Action<object> callback) : base(callback)
        {
            IsComprehensive = isComprehensive;
            StorageDrivesJson = storageDrivesJson;
        }

        public bool IsComprehensive { get; }

        public object StorageDrivesJson { get; }
    }
}
