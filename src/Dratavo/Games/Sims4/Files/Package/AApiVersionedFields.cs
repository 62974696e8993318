using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dratavo.Games.Sims4.Files.Package {
    /// <summary>Base for structures that provide named field access by property path.</summary>
    public abstract class AApiVersionedFields:IContentFields {
        /// <summary>Directory of known public fields.</summary>
        public abstract List<string> ContentFields {
            get;
        }

        /// <summary>Gets or sets a value found by following a dotted property path.</summary>
        /// <param name="index">Supported are all names listed in ContentFields SubBody1.SubBody2.FieldName</param>
        public virtual TypedValue this[string index] {
            get {
                // The path walks nested properties one by one. "A.B" reads property A, then B on
                // its value. An unknown name throws ArgumentOutOfRangeException, and a null step
                // fails on the next GetValue.
                string[] ids = index.Split('.');
                Object obj = this;
                Type wT = GetType();
                foreach (string id in ids) {
                    PropertyInfo pi = wT.GetProperty(id);
                    if (pi == null) {
                        throw new ArgumentOutOfRangeException("index", "Unexpected value received in index: " + index);
                    }
                    wT = pi.PropertyType;
                    obj = pi.GetValue(obj, null);
                }
                // The declared type of the last property is returned, not the runtime type of the
                // value.
                return new TypedValue(wT, obj, "X");
            }
            set {
                string[] ids = index.Split('.');
                Object obj = this;
                Type wT = GetType();
                PropertyInfo pi = null;
                // The walk stops one step short so the last property is set on its parent object.
                // A value-type parent would be set on a boxed copy.
                for (int i = 0; i < ids.Length; i++) {
                    pi = wT.GetProperty(ids[i]);
                    if (pi == null) {
                        throw new ArgumentOutOfRangeException("index", "Unexpected value received in index: " + index);
                    }
                    if (i < ids.Length - 1) {
                        wT = pi.PropertyType;
                        obj = pi.GetValue(obj, null);
                    }
                }
                pi.SetValue(obj, value.Value, null);
            }
        }
    }
}
