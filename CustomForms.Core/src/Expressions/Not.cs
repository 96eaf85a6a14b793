/*
 * Negates its one argument after Convert.ToBoolean, so null becomes true, the strings true and
 * false are parsed, and non-zero numbers count as true.
 */
using System;

namespace CustomForms.Core.Expressions
{
    public class Not : Expression
    {
        public Not(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            //
            // Validate arguments
            //

            if (arguments.Length != 1)
            {
                throw new InvalidOperationException("Only one argument expected");
            }

            return !Convert.ToBoolean(arguments[0]);
        }
    }
}
