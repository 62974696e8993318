using System;
using System.Diagnostics;

namespace Dratavo.Bindings
{
    /// <summary>
    /// Prints debug info to the debug output when <see cref="Convert"/> is called.
    /// </summary>
    /// <typeparam name="T">The type of source and target.</typeparam>
    public class DebugConverter<T> : IConverter<T, T>
    {
        private readonly string _typeName = typeof(T).Name;

        private int _count;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool includeTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string prefix;

        /// <summary>
        /// Prints debug info to the debug output when <see cref="Convert"/> is called.
        /// </summary>
        public DebugConverter()
        {
        }

        public bool IncludeTime
        {
            get { return includeTime; }
            set { includeTime = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public T Convert(T value)
        {
            // Counts calls on this converter instance only, so the number shows how many values
            // have passed through it.
            _count++;

            // Output is laid out as prefix, call number, type name and value, with prefix and
            // value padded to 20 characters. With Prefix "Grid", the third call on an int of 5
            // gives "Grid" padded to 20, a space, then "#3 BindingValue-Int32 = 5" padded.
            string output = string.Format("{0} #{2} BindingValue-{1} = {3}", string.IsNullOrEmpty(Prefix) ? "" : Prefix.PadRight(20) + " ", _typeName, _count, (value == null ? "null" : value.ToString()).PadRight(20));
            if (IncludeTime)
                output += "time = " + DateTime.Now.ToString("hh:mm:ss.fff");

            Debug.WriteLine(output);
            // The value is returned unchanged, so inserting this converter never alters what the
            // binding carries.
            return value;
        }
    }
}
