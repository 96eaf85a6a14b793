/*
 * Tests whether the first argument equals, by AreEqual, any element of the second argument after
 * ToObjectArray conversion.
 */
using System;

namespace CustomForms.Core.Expressions
{
    public class In : Expression
    {
        public In(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {

            var val = arguments[0];

            object[] objArr;

            // A second argument that ToObjectArray rejects with ArgumentException makes the test
            // false instead of failing.
            try
            {
                objArr = ToObjectArray(arguments[1]);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return Array.Exists(objArr, obj => AreEqual(obj, val));
        }
    }
}
