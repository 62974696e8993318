/*
 * Wraps a COM property store so callers can read properties by index, by key, or through named
 * getters for audio device details. The constructor reads every property the store reports into a
 * dictionary keyed by PROPERTYKEY and skips any that fail. Contains and the key indexer answer
 * from that dictionary, and the indexer fetches and caches a key it has not seen. Index-based
 * reads go straight to the store on every call. Most named getters check Contains first and fall
 * back to "Unknown", or to null. Dispose releases the COM interface, and any later read that
 * reaches the store then fails.
 */
using Neptunium.Extensions.External;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dratavo.Radium.Metrics.Hardware
{
    /// <summary>
    /// Holds one key together with the value read for it; instances are created only inside the
    /// assembly, from what the store returned.
    /// </summary>
    public class CoreProperty
    {
        private readonly PROPERTYKEY _propertyKey;

        internal CoreProperty(PROPERTYKEY key, PROPVARIANT value)
        {
            _propertyKey = key;
            _propertyValue = value;
        }

        public PROPERTYKEY Key
        {
            get { return _propertyKey; }
        }

        /// <summary>
        /// Assigned only in the constructor, so a CoreProperty never changes which value it wraps.
        /// </summary>
        private PROPVARIANT _propertyValue;

        public object Value
        {
            // Converts through PROPVARIANT.Value on each read; the getters of CorePropertyStore
            // cast whatever this returns to the type they expect.
            get { return _propertyValue.Value; }
        }
    }

    public class CorePropertyStore
    {
        private IPropertyStore _storeInterface;
        private int _count;
        /// <summary>
        /// Filled once by CheckCache at construction and grown by the key indexer. Contains reads
        /// only this dictionary, so a key whose value failed to load at construction reports as
        /// absent.
        /// </summary>
        private Dictionary<PROPERTYKEY, CoreProperty> _thiscache;

        #region Constructor

        internal CorePropertyStore(IPropertyStore store)
        {
            _storeInterface = store;
            CheckCache();
        }

        #endregion

        #region Properties

        public int Count
        {
            get
            {
                // A zero count is not remembered, so a store reporting no properties is queried
                // again on every read. A nonzero count is kept for the object's lifetime, so
                // properties added to the store later are not reflected.
                if (_count == 0)
                {
                    int TempCount;
                    Marshal.ThrowExceptionForHR(_storeInterface.GetCount(out TempCount));
                    _count = TempCount;
                }
                return _count;
            }
        }

        public CoreProperty this[int index]
        {
            // Bypasses the cache and builds a fresh CoreProperty on each call; a failing HRESULT
            // from GetAt or GetValue becomes an exception.
            get
            {
                PROPVARIANT_INTERNAL value;
                PROPERTYKEY key = Get(index);
                Marshal.ThrowExceptionForHR(_storeInterface.GetValue(ref key, out value));
                return new CoreProperty(key, new PROPVARIANT(value));
            }
        }

        public bool Contains(PROPERTYKEY key)
        {
            return _thiscache.ContainsKey(key);
        }

        public CoreProperty this[PROPERTYKEY key]
        {
            get
            {
                CoreProperty ret;
                // On a miss the value is read from the store and added, so a later call with the
                // same key returns the same instance. If the read fails it throws and nothing is
                // cached.
                if (!_thiscache.TryGetValue(key, out ret))
                {
                    PROPVARIANT_INTERNAL value;
                    Marshal.ThrowExceptionForHR(_storeInterface.GetValue(ref key, out value));
                    ret = new CoreProperty(key, new PROPVARIANT(value));
                    _thiscache.Add(key, ret);
                }
                return ret;
            }
        }

        private void CheckCache()
        {
            // Makes a second call a no-op, so the dictionary is built only once.
            if (_thiscache != null) return;
            _thiscache = new Dictionary<PROPERTYKEY, CoreProperty>();
            // Count is evaluated on each pass but is cached after its first nonzero result. Each
            // property is read inside its own try, so one failing GetAt or GetValue, or a repeated
            // key that makes Add throw, does not stop the rest.
            for (int i = 0; i < Count; i++)
            {
                try
                {
                    PROPERTYKEY key = Get(i);
                    PROPVARIANT_INTERNAL value;
                    Marshal.ThrowExceptionForHR(_storeInterface.GetValue(ref key, out value));
                    _thiscache.Add(key, new CoreProperty(key, new PROPVARIANT(value)));
                }
                catch { }//ignore errors that occur when obtaining certain properties
            }
        }

        /// <summary>
        /// Maps a position in 0..Count-1 to its key; any failing HRESULT surfaces as an exception.
        /// </summary>
        public PROPERTYKEY Get(int index)
        {
            PROPERTYKEY key;
            Marshal.ThrowExceptionForHR(_storeInterface.GetAt(index, out key));

            return key;
        }

        /// <summary>
        /// Same path as the int indexer: two store calls and a new CoreProperty on each call, with
        /// no cache.
        /// </summary>
        public CoreProperty GetValue(int index)
        {
            PROPVARIANT_INTERNAL value;
            PROPERTYKEY key = Get(index);
            Marshal.ThrowExceptionForHR(_storeInterface.GetValue(ref key, out value));

            return new CoreProperty(key, new PROPVARIANT(value));
        }

        /// <summary>
        /// The array holds CoreProperty objects typed as object, not raw values. For a Count of 3
        /// it calls GetValue(0), GetValue(1) and GetValue(2), and each call reaches the store.
        /// </summary>
        public object[] GetValues()
        {
            object[] values = new object[Count];
            for (int i = 0; i < Count; i++)
            {
                values[i] = GetValue(i);
            }

            return values;
        }

        public string FriendlyName
        {
            get
            {
                // Prefers the device friendly name, then the endpoint name, then "Unknown".
                if (Contains(PKEY_Device_FriendlyName))
                {
                    // The cast throws InvalidCastException if the stored value is not a string,
                    // and yields null if Value is null; the other string getters below behave the
                    // same way.
                    return (string)this[PKEY_Device_FriendlyName].Value;
                }
                if (Contains(PKEY_AudioEndpoint_Name))
                {
                    return (string)this[PKEY_AudioEndpoint_Name].Value;
                }
                return "Unknown";
            }
        }

        public WAVEFORMATEX? Format
        {
            get
            {
                // Returns null only when the key is absent from the cache.
                if (Contains(PKEY_DeviceFormat))
                {
                    // The value must be a byte array, and its bytes are reinterpreted as a
                    // WAVEFORMATEX by ByteArrayToStructure.
                    byte[] bytes = (byte[])this[PKEY_DeviceFormat].Value;
                    WAVEFORMATEX x = ByteArrayToStructure<WAVEFORMATEX>(bytes);
                    return x;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// The endpoint keys built below all use this one set identifier and are told apart only by
        /// the property id passed to PROPERTYKEY, from 0 to 8.
        /// </summary>
        private static Guid PKEY_AudioEndpoint_FormFactor = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);
        private static Guid PKEY_AudioEndpoint_ControlPanelPageProvider = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);
        private static Guid PKEY_AudioEndpoint_Association = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);
        private static Guid PKEY_AudioEndpoint_PhysicalSpeakers = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);
        private static Guid PKEY_AudioEndpoint_GUID = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);

        private static Guid PKEY_AudioEndpoint_Disable_SysFx = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);
        private static Guid PKEY_AudioEndpoint_FullRangeSpeakers = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);
        private static Guid PKEY_AudioEndpoint_Supports_EventDriven_Mode = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);
        private static Guid PKEY_AudioEndpoint_JackSubType = new Guid(0x1DA5D803, 0xD492, 0x4EDD, 0x8C, 0x23, 0xE0, 0xC0, 0xFF, 0xEE, 0x7F, 0x0E);

        private static Guid PKEY_AudioEngine_DeviceFormat = new Guid(0xF19F064D, 0x082C, 0x4E27, 0xBC, 0x73, 0x68, 0x82, 0xA1, 0xBB, 0x8E, 0x4C);
        private static Guid PKEY_AudioEngine_OEMFormat = new Guid(0xE4870E26, 0x3CC5, 0x4CD2, 0xBA, 0x46, 0xCA, 0x0A, 0x9A, 0x70, 0xED, 0x04);

        /// <summary>
        /// This identifier and the ones in PKEY_Device_DeviceDesc and PKEY_Device_Class hold the
        /// same value; the keys built from them differ only by the ids 14, 2 and 9.
        /// </summary>
        private static Guid PKEY_Audio_Device_FriendlyName = new Guid(0xA45C254E, 0xDF1C, 0x4EFD, 0x80, 0x20, 0x67, 0xD1, 0x46, 0xA8, 0x50, 0xE0);
        private static Guid PKEY_DeviceInterface_FriendlyName = new Guid(0x026E516E, 0xB814, 0x414B, 0x83, 0xCD, 0x85, 0x6D, 0x6F, 0xEF, 0x48, 0x22);
        private static Guid PKEY_AudioEndpoint_PortPath = new Guid("233164c8-1b2c-4c7d-bc68-b671687a2567");
        private static Guid PKEY_Device_DeviceDesc = new Guid(0xA45C254E, 0xDF1C, 0x4EFD, 0x80, 0x20, 0x67, 0xD1, 0x46, 0xA8, 0x50, 0xE0);
        private static Guid PKEY_Device_Class = new Guid(0xA45C254E, 0xDF1C, 0x4EFD, 0x80, 0x20, 0x67, 0xD1, 0x46, 0xA8, 0x50, 0xE0);

        /// <summary>
        /// Each PROPERTYKEY pairs a set identifier with a property id, and the two parts together
        /// name one property.
        /// </summary>
        private static readonly PROPERTYKEY PKEY_AudioEndpoint_Name = new PROPERTYKEY(new Guid("b3f8fa53-0004-438e-9003-51a46e139bfc"), 6);
        private static readonly PROPERTYKEY PKEY_Device_FriendlyName = new PROPERTYKEY(PKEY_Audio_Device_FriendlyName, 14);
        private static readonly PROPERTYKEY PKEY_FormFactor = new PROPERTYKEY(PKEY_AudioEndpoint_FormFactor, 0);
        private static readonly PROPERTYKEY PKEY_ControlPanelPageProvider = new PROPERTYKEY(PKEY_AudioEndpoint_ControlPanelPageProvider, 1);
        private static readonly PROPERTYKEY PKEY_Association = new PROPERTYKEY(PKEY_AudioEndpoint_Association, 2);
        private static readonly PROPERTYKEY PKEY_PhysicalSpeakers = new PROPERTYKEY(PKEY_AudioEndpoint_PhysicalSpeakers, 3);
        private static readonly PROPERTYKEY PKEY_GUID = new PROPERTYKEY(PKEY_AudioEndpoint_GUID, 4);
        private static readonly PROPERTYKEY PKEY_Disable_SysFx = new PROPERTYKEY(PKEY_AudioEndpoint_Disable_SysFx, 5);
        private static readonly PROPERTYKEY PKEY_FullRangeSpeakers = new PROPERTYKEY(PKEY_AudioEndpoint_FullRangeSpeakers, 6);
        private static readonly PROPERTYKEY PKEY_Supports_EventDriven_Mode = new PROPERTYKEY(PKEY_AudioEndpoint_Supports_EventDriven_Mode, 7);
        private static readonly PROPERTYKEY PKEY_JackSubType = new PROPERTYKEY(PKEY_AudioEndpoint_JackSubType, 8);
        private static readonly PROPERTYKEY PKEY_DeviceFormat = new PROPERTYKEY(PKEY_AudioEngine_DeviceFormat, 0);
        private static readonly PROPERTYKEY PKEY_OEMFormat = new PROPERTYKEY(PKEY_AudioEngine_OEMFormat, 3);
        private static readonly PROPERTYKEY PKEY_DeviceInterfaceFriendlyName = new PROPERTYKEY(PKEY_DeviceInterface_FriendlyName, 2);
        private static readonly PROPERTYKEY PKEY_PortPath = new PROPERTYKEY(PKEY_AudioEndpoint_PortPath, 1);
        private static readonly PROPERTYKEY PKEY_Audio_Device_DeviceDesc = new PROPERTYKEY(PKEY_Device_DeviceDesc, 2);
        private static readonly PROPERTYKEY PKEY_Audio_Device_Class = new PROPERTYKEY(PKEY_Device_Class, 9);

        private T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            // Pins the array so the garbage collector cannot move it while PtrToStructure copies
            // its bytes into a new T. The array must hold at least as many bytes as the marshalled
            // size of T.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T stuff = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return stuff;
        }



        public string Class
        {
            get
            {
                if (Contains(PKEY_Audio_Device_Class))
                {
                    return (string)this[PKEY_Audio_Device_Class].Value;
                }
                return "Unknown";
            }
        }

        public string Description
        {
            get
            {
                if (Contains(PKEY_Audio_Device_DeviceDesc))
                {
                    return (string)this[PKEY_Audio_Device_DeviceDesc].Value;
                }
                return "Unknown";
            }
        }



        public string InterfaceFriendlyName
        {
            get
            {
                // Prefers the interface friendly name and falls back to the endpoint name, the
                // same fallback that FriendlyName uses.
                if (Contains(PKEY_DeviceInterfaceFriendlyName))
                {
                    return (string)this[PKEY_DeviceInterfaceFriendlyName].Value;
                }
                if (Contains(PKEY_AudioEndpoint_Name))
                {
                    return (string)this[PKEY_AudioEndpoint_Name].Value;
                }
                return "Unknown";
            }
        }

        public string ControlPanelPageProvider
        {
            get
            {
                if (Contains(PKEY_ControlPanelPageProvider))
                {
                    return (string)this[PKEY_ControlPanelPageProvider].Value;
                }
                return "Unknown";
            }
        }

        public string Association
        {
            get
            {
                if (Contains(PKEY_Association))
                {
                    return (string)this[PKEY_Association].Value;
                }
                return "Unknown";
            }
        }

        public string GUID
        {
            get
            {
                // Unlike the other string getters, a missing key yields null instead of "Unknown".
                if (Contains(PKEY_GUID))
                {
                    return (string)this[PKEY_GUID].Value;
                }
                return null;
            }
        }

        public string Disable_SysFx
        {
            get
            {
                if (Contains(PKEY_Disable_SysFx))
                {
                    // Convert.ToString accepts any value type the property holds, so a numeric 1
                    // becomes "1" and a null value becomes an empty string, where the string casts
                    // in the other getters would throw.
                    return Convert.ToString(this[PKEY_Disable_SysFx].Value);
                }
                return "Unknown";
            }
        }

        public string FullRangeSpeakers
        {
            get
            {
                if (Contains(PKEY_FullRangeSpeakers))
                {
                    return Convert.ToString(this[PKEY_FullRangeSpeakers].Value);
                }
                return "Unknown";
            }
        }

        public string JackSubType
        {
            get
            {
                if (Contains(PKEY_JackSubType))
                {
                    return (string)this[PKEY_JackSubType].Value;
                }
                return "Unknown";
            }
        }

        public string PortPath
        {
            get
            {
                if (Contains(PKEY_PortPath))
                {
                    return (string)this[PKEY_PortPath].Value;
                }
                return "Unknown";
            }
        }

        #endregion

        #region Dispose Pattern

        public virtual void Dispose()
        {
            // Releases the COM reference once. A second call finds the field null and does
            // nothing.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The COM object is released only on explicit disposal. On the finalizer path, where
            // disposing is false, nothing is released.
            if (disposing)
            {
                if (_storeInterface != null)
                {
                    Marshal.ReleaseComObject(_storeInterface);
                    _storeInterface = null;
                }
            }
        }

        ~CorePropertyStore()
        {
            // Dispose(false) does nothing in this class; a subclass that overrides Dispose(bool)
            // can act on it.
            Dispose(false);
        }
        #endregion
    }
}
