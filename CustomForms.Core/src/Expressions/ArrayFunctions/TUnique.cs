/*
 * Implements an expression function that keeps, from an array of array entries, only the first
 * entry for each distinct value at a given position, preserving order. Apply requires exactly two
 * arguments, an int position and then the array, and converts the array with the base class's
 * ToObjectArray before a single pass over it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions.ArrayFunctions
{
    public class TUnique : Expression
    {
        public TUnique(Context context, JArray expression)
            : base(context, expression)
        {

        }

        public override object Apply(string key, params object[] arguments)
        {
            if (arguments.Length != 2)
            {
                throw new ArgumentException("Exactly 2 arguments expected", nameof(arguments));
            }
            if (!(arguments[0] is int))
            {
                throw new ArgumentException("Argument 0: `int` expected", nameof(arguments));
            }
            var index = (int)arguments[0];
            var array = ToObjectArray(arguments[1]);

            // With position 0, entries [1,"a"], [1,"b"], [2,"c"] give [1,"a"], [2,"c"]; entries
            // that are not object[] are skipped.
            var valuesHash = new HashSet<object>();
            var returnArray = new List<object>();
            foreach (var item in array)
            {
                var itemArray = item as object[];
                if (itemArray != null)
                {
                    if (!valuesHash.Contains(itemArray[index]))
                    {
                        valuesHash.Add(itemArray[index]);
                        returnArray.Add(item);
                    }
                }
                else
                {
                    Debug.WriteLine("TUnique - entry should be an array");
                }
            }

            return returnArray.ToArray();
        }
    }
}
