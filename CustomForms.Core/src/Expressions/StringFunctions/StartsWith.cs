/*
 * Tests whether the first argument's text begins with the second's, using a culture-sensitive
 * comparison, so startswith(abc, ab) holds; an empty second argument always yields true.
 */
using System;

namespace CustomForms.Core.Expressions.StringFunctions
{
    public class StartsWith : Expression
    {
        public StartsWith(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            var valueLeft = arguments[0].ToString();
            var valueRight = arguments[1].ToString();

            return valueLeft.StartsWith(valueRight, StringComparison.CurrentCulture);
        }
    }
}
