/*
 * Turns a sequence into query-string pairs that all share one label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

public static class ArgumentExtensions {
    public static String ConvertToQuerystring(this IEnumerable collection, String label) {
        NameValueCollection nvc = new NameValueCollection();
        foreach (var c in collection) {
            nvc.Add(label, c.ToString());
        }
        // Label "id" over 1 and 2 gives "id=1&id=2"; an empty sequence gives an empty string.
        return String.Join("&", nvc.AllKeys
            .Where(key => !String.IsNullOrWhiteSpace(nvc[key]))
            .Select(key => String.Join("&", nvc.GetValues(key).Select(val => key + "=" + val))));
    }
}
