namespace Dratavo.Common.Win.Reg
{
    /// <summary>
    /// Names the supported registry hives; the order of members sets their underlying integer
    /// values, so reordering changes any persisted value.
    /// </summary>
    public enum RegistryRootKeyType
    {
        /// <summary>
        /// Represents the current user registry root key: HKEY_CURRENT_USER (HKCU).
        /// </summary>
        CurrentUser,

        /// <summary>
        /// Represents the classes registry root key: HKEY_CLASSES_ROOT (HKCR).
        /// </summary>
        ClassesRoot,

        /// <summary>
        /// Represents the local machine registry root key: HKEY_LOCAL_MACHINE (HKLM).
        /// </summary>
        LocalMachine,

        /// <summary>
        /// Represents the users registry root key: HKEY_USERS (HKU).
        /// </summary>
        Users
    }
}
