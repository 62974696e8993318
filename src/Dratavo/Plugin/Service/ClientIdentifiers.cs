/*
 * Checks a client identifier string against a fixed set of two accepted values, using the
 * HashSet's default ordinal, case-sensitive string comparison.
 */
namespace Dratavo.Plugin.Service
{
    using System.Collections.Generic;

    internal static class ClientIdentifiers
    {
        private const string Overwolf = "Overwolf";
        private const string Take2    = "Take2";

        private static HashSet<string> identifiers = new HashSet<string>
        {
            Overwolf,
            Take2
        };


        /// <summary>
        /// A null identifier returns false, since the set holds no null entry.
        /// </summary>
        public static bool Has(string clientIdentifier)
            => identifiers.Contains(clientIdentifier);
    }
}
