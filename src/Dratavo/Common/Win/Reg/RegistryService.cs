using System;
using Microsoft.Win32;
using Dratavo.Logging;

namespace Dratavo.Common.Win.Reg
{
    /// <summary>
    /// Reads and writes keys under the four root hives that GetRootKey maps.
    /// </summary>
    public class RegistryService : IRegistryService
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryService"/> class.
        /// </summary>
        /// <param name="logger">Logger</param>
        public RegistryService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Retrieves the specified value from the specified registry key.
        /// </summary>
        /// <param name="keyName">Registry key name</param>
        /// <param name="valueName">Value to retrieve from the specified registry key</param>
        /// <param name="defaultValue">A default value to return when the value does not exist</param>
        /// <returns>A string containing the value of the given key or the default value if it does not exist</returns>
		public string GetStringValue(string keyName, string valueName, string defaultValue)
		{
			// keyName must begin with a root name such as HKEY_CURRENT_USER. The result is the
			// default value when the key is missing, and also when the value exists but is not a
			// string, such as a DWORD.
			return (Registry.GetValue(keyName, valueName, defaultValue) as string) ?? defaultValue;
		}

        /// <summary>
        /// 在指定的注册表路径，创建子项的键值对
        /// </summary>
        /// <param name="path">注册表路径</param>
        /// <param name="key">需要创建的键(Key)</param>
        /// <param name="value">需要创建的值(Value)</param>
        public void CreateSubKey(RegistryRootKeyType rootKey, string path, string key = null, string value = null)
        {
            // 参数验证
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("sub key path cannot be null or whitespace.", nameof(path));
            }

            // 解析注册表根类型
            RegistryKey rootRegistry = this.GetRootKey(rootKey);

            // 以可写模式打开或创建子项
            using var subKey = rootRegistry.CreateSubKey(path);
            if (subKey == null)
            {
                throw new Exception($"Failed to create or open the registry key at path: {path}");
            }

            // 如果提供了键和值，则设置注册表项
            if (key != null && value != null)
            {
                subKey.SetValue(key, value);
            }
        }

        // 检查子项是否存在
        public bool CheckKeyExist(RegistryRootKeyType rootKeyType, string subKeyName)
        {
            if (string.IsNullOrWhiteSpace(subKeyName))
            {
                throw new ArgumentException("Key name cannot be null or whitespace.", nameof(subKeyName));
            }

            RegistryKey rootRegistry = this.GetRootKey(rootKeyType);

            if (rootRegistry == null)
            {
                _logger.Error($"Root key not found: {rootRegistry}");
                return false;
            }

            // Opened read-only and disposed at once, since only existence is reported.
            using (RegistryKey key = rootRegistry.OpenSubKey(subKeyName))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Unknown enum values throw instead of falling back to some hive.
        /// </summary>
        private RegistryKey GetRootKey(RegistryRootKeyType rootKeyType)
        {
            return rootKeyType switch
            {
                RegistryRootKeyType.CurrentUser => Registry.CurrentUser,
                RegistryRootKeyType.LocalMachine => Registry.LocalMachine,
                RegistryRootKeyType.ClassesRoot => Registry.ClassesRoot,
                RegistryRootKeyType.Users => Registry.Users,
                _ => throw new ArgumentOutOfRangeException(nameof(rootKeyType), $"Unsupported registry folder: {rootKeyType}"),
            };
        }
    }
}
