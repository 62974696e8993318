namespace Dratavo.Common.Win.Reg
{
    /// <summary>
    /// Abstraction over Windows registry access so callers can substitute it in tests.
    /// </summary>
    public interface IRegistryService
    {
        #region Methods

        /// <summary>
        /// Gets the String value within the registry at the path for the key and value name.
        /// </summary>
        /// <param name="defaultValue">The default value to return if the value does not exist or could not be retrieved.</param>
        string GetStringValue(string keyName, string valueName, string defaultValue);

        /// <summary>
        /// Creates registry sub-key under the current registry root key.
        /// </summary>
        /// <param name="path">The full registry path relative to the root key provided.</param>
        void CreateSubKey(RegistryRootKeyType rootKey, string path, string key = null, string value = null);

        /// <summary>
        /// Checks if a registry path exist under the current registry root key.
        /// </summary>
        bool CheckKeyExist(RegistryRootKeyType rootKeyType, string keyName);

        #endregion Methods
    }
}
