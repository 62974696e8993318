/*
 * MediatR request base that stores the caller's result callback, exposed as an Action taking a
 * CallbackResult.
 */
using FenlaLia.Contract;
using MediatR;
using System;

namespace Dratavo.Plugin.API.Requests
{
    internal class ApiRequestBase : IRequest
    {
        public Action<CallbackResult> Callback { get; }

        internal ApiRequestBase(Action<object> callback)
        {
            Callback = callback;   
        }
    }
}
