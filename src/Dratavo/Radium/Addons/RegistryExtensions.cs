using Dratavo.Common.Extensions;
using Microsoft.Win32;
using System;
using System.Security.AccessControl;

namespace Dratavo.Radium.Addons
{
    public static class RegistryExtensions
    {
        /// <summary>
        /// Invokes DeleteValue(name) but does not throw an exception (returns false)
        /// if the exception is caught.
        /// </summary>
        public static bool TryDeleteValue(this RegistryKey root, string name)
        {
            // Catches every exception, including a missing value or denied access, so a false
            // result does not tell the caller which one happened.
            try
            {
                root.DeleteValue(name);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Atempts to delete a subkey only if it exists.
        /// </summary>
        public static bool TryDeleteSubKey(this RegistryKey root, string name)
        {
            // Existence is probed with SetValue rights, so a key that exists but cannot be opened
            // for writing throws here rather than returning false.
            var exists = root.OpenSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue) != null;
            if (exists)
            {
                // Non-recursive delete: it throws if the subkey has children, even though the
                // check above passed.
                root.DeleteSubKey(name);
            }

            return exists;
        }

        /// <summary>
        /// Opens a subkey if it exists, if it doesn't exist, creates it and returns that instead.
        /// </summary>
        public static RegistryKey OpenOrCreateSubKey(this RegistryKey root, string name, bool writable)
        {
            var key = root.OpenSubKey(name, writable);
            // Returns a writable key when it has to create one, even when writable is false.
            return key ?? root.CreateSubKey(name);
        }

        /// <summary>
        /// Opens a subkey if it exists, if it doesn't exist, creates it and returns that instead.
        /// </summary>
        public static RegistryKey OpenOrCreateSubKey(this RegistryKey root, string name)
        {
            var key = root.OpenSubKey(name);
            // The opened key is read-only, but a newly created one is writable, so what the caller
            // can do depends on whether the key already existed.
            return key ?? root.CreateSubKey(name);
        }

        /// <summary>
        /// Opens a subkey if it exists, if it doesn't exist, creates it and returns that instead.
        /// </summary>
        public static RegistryKey OpenOrCreateSubKey(this RegistryKey root, string name,
            RegistryKeyPermissionCheck permissionCheck, RegistryRights rights)
        {
            var key = root.OpenSubKey(name, permissionCheck, rights);
            return key ?? root.CreateSubKey(name, permissionCheck);
        }
    }
}
