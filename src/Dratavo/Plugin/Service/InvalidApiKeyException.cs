/*
 * Exception with a fixed message, signalling that API key validation failed.
 */
namespace Dratavo.Plugin.Service
{
    using System;

    internal class InvalidApiKeyException : Exception
    {
        public InvalidApiKeyException()
            : base("Api Key validation failed")
        {
        }
    }
}
