/*
 * Insert-or-replace on a non-generic IDictionary: an existing key has its value overwritten, and a
 * missing key is added.
 */
using System.Collections;

namespace Ixnovik.Extensions {
    public static class DictionaryExtensions {
        public static void Update(this IDictionary dict, object key, object value) {
            if(dict.Contains(key)) {
                dict[key] = value;
            }
            else {
                dict.Add(key, value);
            }
        }
    }
}
