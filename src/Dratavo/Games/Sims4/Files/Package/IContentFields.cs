using System;
using System.Collections.Generic;

namespace Dratavo.Games.Sims4.Files.Package {
    /// <summary>Named access to the fields of a package structure.</summary>
    public interface IContentFields {
        List<string> ContentFields { get; }

        /// <summary>A field by its dotted property path.</summary>
        TypedValue this[string index] { get; set; }
    }

    /// <summary>A field's value with the type it was declared with, and the format to show it in.</summary>
    public class TypedValue {
        public Type Type { get; }
        public object Value { get; }
        public string Format { get; }

        public TypedValue(Type type, object value, string format = "") {
            Type = type;
            Value = value;
            Format = format;
        }
    }
}
