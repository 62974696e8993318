/*
 * MediatR request carrying an app ID and a scheme name, both strings, with the result callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.RegistryRegister
{
    internal class RegisterAppSchemeRequest : 
        ApiRequestBase
    {
        public string AppId { get; }
        public string SchemeName { get; }

        internal RegisterAppSchemeRequest(string appId, string schemeName, Action<object> callback)
            : base(callback)
        {
            AppId = appId;
            SchemeName = schemeName;
        }
    }
}
