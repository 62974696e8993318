/*
 * Request to detect a game from a path, with its input carried as an untyped DataObj plus the
 * callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.Games
{
    internal class DetectGameFromPathRequest : ApiRequestBase
    {
        internal DetectGameFromPathRequest(object dataObj, Action<object> callback) : base(callback)
        {
            DataObj = dataObj;
        }

        public object DataObj { get; }
    }
}
