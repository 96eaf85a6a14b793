 /*
  * Reads an object's runtime properties by reflection into a dictionary from property name to
  * value, typed as T.
  */
 using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ixnovik.Extensions {
    public static class ObjectExtensions {

        public static Dictionary<string, T> ToDictionary<T>(this object obj) {
            var dictionary = new Dictionary<string, T>();

            var properties = obj.GetType().GetRuntimeProperties();

            foreach (var prop in properties) {
                try {
                    // If a getter throws or a value can't be cast to T, default(T) is stored under
                    // that name instead of failing the whole call.
                    var value = (T)prop.GetValue(obj);
                    dictionary.Add(prop.Name, value);
                }
                catch(Exception) {
                    dictionary.Add(prop.Name, default(T));
                }

            }
            return dictionary;
        }

    }
}
