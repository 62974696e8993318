/*
 * Holds the fixed set of accepted client identifiers, filled once by the static constructor and
 * checked by ApiPluginHost.Init.
 */
using System.Collections.Generic;

namespace Dratavo.Agent.Service {
    internal static class ClientIdentifiers {
        private const string Ixnevia = "Ixnevia";
        private const string Garrelia = "Garrelia";

        private static HashSet<string> identifiers;
        static ClientIdentifiers() {
            identifiers = new HashSet<string>();
            identifiers.Add(Ixnevia);
            identifiers.Add(Garrelia);
        }
        /// <summary>
        /// A null id returns false instead of throwing.
        /// </summary>
        public static bool Has(string clientIdentifier) {
            // Contains is case sensitive, so "ixnevia" is refused.
            return identifiers.Contains(clientIdentifier);
        }
    }
}
