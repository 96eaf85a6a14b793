/*
 * Implements an expression function that removes duplicates from its single array argument,
 * keeping the first occurrence of each value in its original order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions.ArrayFunctions
{
    public class Unique : Expression
    {
        public Unique(Context context, JArray expression)
            : base(context, expression)
        {

        }

        public override object Apply(string key, params object[] arguments)
        {
            if (arguments.Length != 1)
            {
                throw new ArgumentException(nameof(arguments));
            }

            var array = ToObjectArray(arguments[0]);
            // Values are compared by their Equals, so [1, 2, 1, 3] gives [1, 2, 3]; the result is
            // an object array, empty when there are no items.
            var valuesHash = new HashSet<object>();
            var returnArray = new List<object>();
            foreach (var item in array)
            {
                if (!valuesHash.Contains(item))
                {
                    valuesHash.Add(item);
                    returnArray.Add(item);
                }
            }

            return returnArray.ToArray();
        }
    }
}
