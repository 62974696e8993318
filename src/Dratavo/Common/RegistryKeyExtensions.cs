/*
 * Opens a named subkey for writing, creating it when OpenSubKey finds nothing, so callers can set
 * values on the result either way.
 */
using Microsoft.Win32;

namespace Dratavo.Common
{
    public static class RegistryKeyExtensions
    {
        public static RegistryKey CreateOpen(this RegistryKey registryKey, string name)
        {
            var key = registryKey.OpenSubKey(name, true);
            if (key == null)
            {
                key = registryKey.CreateSubKey(name);
            }
            return key;
        }
    }
}
