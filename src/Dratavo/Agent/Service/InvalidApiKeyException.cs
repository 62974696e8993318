/*
 * Thrown when a connection's Authorization header does not carry the expected API key.
 */
using System;

namespace Dratavo.Agent.Service {
    internal class InvalidApiKeyException: Exception {
        public InvalidApiKeyException(): base("Api Key validation failed") { }
    }
}
