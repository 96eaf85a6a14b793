/*
 * Returns true at the first argument that converts to true and false otherwise, including with no
 * arguments; arguments after the first true one are never converted.
 */
using System;

namespace CustomForms.Core.Expressions
{
    public class Or : Expression
    {
        public Or(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            foreach (var argument in arguments)
            {
                var result = Convert.ToBoolean(argument);
                if (result) return true;
            }

            return false;
        }
    }
}
