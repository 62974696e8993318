/*
 * MediatR request carrying an X and Y integer pair together with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests
{
    internal class GetForegroundWindowRequest :
        ApiRequestBase
    {
        public int X { get; }
        public int Y { get; }

        internal GetForegroundWindowRequest(int x, int y, Action<object> callback)
            : base(callback)
        {
            X = x;
            Y = y;
        }
    }
}
