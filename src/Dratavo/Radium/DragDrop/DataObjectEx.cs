namespace Dratavo.Radium.DragDrop
{
    using System;
    using System.Windows;

    /// <summary>
    /// Provides data object extensions specifically for drag and drop.
    /// </summary>
    public static class DataObjectEx
    {
        /// <summary>
        /// Returns the data stored under a format whose type is assignable to the given type.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="t">The t.</param>
        /// <returns></returns>
        public static object TryGetData(this IDataObject data, Type t)
        {
            foreach (var format in data.GetFormats())
            {
                // Formats are matched by treating each format name as a type name. This finds data
                // stored under an assembly-qualified name, as StartDrag does. Names that resolve
                // to no type are skipped.
                var type = Type.GetType(format, false);
                if (type != null && t.IsAssignableFrom(type))
                {
                    var obj = data.GetData(format);
                    // The stored object is checked as well, because the format name alone does not
                    // guarantee its type.
                    if (obj != null && t.IsInstanceOfType(obj))
                    {
                        return obj;
                    }
                }
            }

            // Null means no matching format. Data stored as a null value cannot be told apart from
            // missing data.
            return null;
        }

        /// <summary>
        /// Returns data based on type getter.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="data">The data.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool TryGetData<T>(this IDataObject data, out T value)
        {
            var tempValue = TryGetData(data, typeof(T));
            if (tempValue != null)
            {
                // The cast cannot fail, because TryGetData only returns objects that are instances
                // of T.
                value = (T)tempValue;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Returns a type conversion flag.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="t">The t.</param>
        /// <returns></returns>
        public static bool HasData(this IDataObject data, Type t)
        {
            return TryGetData(data, t) != null;
        }

        /// <summary>
        /// Returns a type conversion flag.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static bool HasData<T>(this IDataObject data)
        {
            return TryGetData(data, typeof(T)) != null;
        }

        /// <summary>
        /// Returns the value of the data getter.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static T GetData<T>(this IDataObject data)
        {
            T value;
            // The result is ignored. When nothing matches, this returns default(T), which is null
            // for reference types and zero for value types.
            TryGetData(data, out value);
            return value;
        }
    }
}
