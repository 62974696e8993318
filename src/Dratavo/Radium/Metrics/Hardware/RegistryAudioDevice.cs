/*
 * Builds objects and strings from registry keys. The two list builders walk a '/'-separated path
 * from a start key, then create one T per subkey through its parameterless constructor and Init; a
 * subkey that fails is logged and skipped. GetIndexedRegistryObjects takes only subkeys whose
 * names parse as integers. ParseRegistryString turns a value into text and decodes byte arrays as
 * zero-terminated UTF-8 or UTF-16LE. Failures are logged and become an empty list or the default
 * value rather than an exception.
 */
using Dratavo.Logging;
using Dratavo.Radium.Metrics.Serialization;
using Dratavo.Radium.Portable;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;

namespace Dratavo.Radium.Metrics.Hardware
{
    public struct DefaultAudioID
    {
        public ERole Role { get; set; }
        public string ID { get; set; }
    }

    public class RegistryHelper
    {
        public static List<T> GetIndexedRegistryObjects<T>(string path, RegistryKey startKey) where T : IRegistryKeyModel, new()
        {
            List<T> objectList = new List<T>();
            try
            {
                // A segment that names a missing subkey makes OpenSubKey return null, and the next
                // call throws. The outer catch then logs the error and returns the list, which is
                // still empty.
                string[] paths = path.Split('/');
                RegistryKey namesKey = startKey;
                for (int i = 0; i < paths.Length; i++)
                {
                    namesKey = namesKey.OpenSubKey(paths[i]);
                }
                System.Collections.Generic.IEnumerable<string> keysNames = namesKey.GetSubKeyNames();
                int deviceNum;
                foreach (string keyName in keysNames)
                {
                    try
                    {
                        // Names such as "0" or "12" pass this check; any other name is skipped
                        // without logging.
                        if (!Int32.TryParse(keyName, out deviceNum))
                            continue;

                        RegistryKey device = namesKey.OpenSubKey(keyName);

                        var instance = new T();
                        instance.Init(device);
                        objectList.Add(instance);
                    }
                    catch (Exception ex)
                    {
                        Logger.Info(ex, "GetRegistryObjects error 1");
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "GetRegistryObjects error 2");
            }
            return objectList;
        }

        public static List<T> GetAllRegistryObjects<T>(string path, RegistryKey startKey) where T : IRegistryKeyModel, new()
        {
            List<T> objectList = new List<T>();
            try
            {
                string[] paths = path.Split('/');
                RegistryKey namesKey = startKey;
                for (int i = 0; i < paths.Length; i++)
                {
                    // Unlike the indexed variant, a missing intermediate key returns the empty
                    // list without logging. A missing final segment still reaches GetSubKeyNames
                    // on null, and the outer catch logs it.
                    if (namesKey == null)
                    {
                        return objectList;
                    }
                    namesKey = namesKey.OpenSubKey(paths[i]);
                }
                System.Collections.Generic.IEnumerable<string> keysNames = namesKey.GetSubKeyNames();
                // Every subkey is taken, whatever its name.
                foreach (string keyName in keysNames)
                {
                    try
                    {
                        RegistryKey device = namesKey.OpenSubKey(keyName);

                        var instance = new T();
                        instance.Init(device);
                        objectList.Add(instance);
                    }
                    catch (Exception ex)
                    {
                        Logger.Info(ex, "GetRegistryObjects error 1");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "GetRegistryObjects error 2");
            }
            return objectList;
        }

        public static string ParseRegistryString(RegistryKey key, string name, string defaultValue)
        {
            try
            {
                object value = key.GetValue(name);
                // GetValue returns null when the name is not present, and the caller's default is
                // used.
                if (value == null)
                {
                    return defaultValue;
                }
                // Strings are returned as they are, byte arrays are decoded, and any other kind
                // falls back to ToString, so a DWORD value of 5 gives "5".
                string s = value as string;
                if (s != null) return s;
                var bytes = value as byte[];
                if (bytes != null) return ReadUtfAuto(bytes);
                return value.ToString();
            }
            catch (Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex, "Unable to find value in registry.");
                return defaultValue;
            }
        }

        public static string ParseRegistryString(string path, RegistryKey startKey, string name, string defaultValue)
        {
            try
            {
                string[] paths = path.Split('/');
                RegistryKey subKey = startKey;
                for (int i = 0; i < paths.Length; i++)
                {
                    // A missing subkey leaves subKey null; the inner overload then fails on
                    // GetValue, logs the error and returns defaultValue.
                    subKey = subKey.OpenSubKey(paths[i]);
                }

                return ParseRegistryString(subKey, name, defaultValue);
            }
            catch (Exception ex)
            {
                Dratavo.Logging.Logger.Error(ex, "Unable to find value in registry.");
                return defaultValue;
            }
        }

        static string ReadUtfAuto(byte[] p) // detect 8 vs 16
        {
            // A zero second byte is taken as the high byte of a UTF-16LE character. The bytes 41
            // 00 42 00 00 00 take the UTF-16 path and give "AB", and the bytes 41 42 00 take the
            // UTF-8 path and also give "AB"; an empty array gives "".
            if (p.Length >= 2 && p[1] == 0) return ReadUtf16Z(p);
            return ReadUtf8Z(p);
        }

        static string ReadUtf8Z(byte[] p)
        {
            int i = 0;
            while (i < p.Length && p[i] != 0) i++;
            // Only the bytes before the first zero are decoded; if there is no zero, the whole
            // array is decoded.
            return System.Text.Encoding.UTF8.GetString(p, 0, i);
        }

        static string ReadUtf16Z(byte[] p)
        {
            int i = 0;
            while (i + 1 < p.Length && (p[i] != 0 || p[i + 1] != 0)) i += 2;
            // The scan steps two bytes at a time, so the 00 00 terminator is matched only on
            // character boundaries, and a trailing odd byte is left out.
            return System.Text.Encoding.Unicode.GetString(p, 0, i); // UTF-16LE
        }
    }
}
