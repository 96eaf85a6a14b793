/*
 * Evaluates a logical AND over already-evaluated child values. Each one goes through
 * Convert.ToBoolean, and the first false returns false; with no arguments the result is true.
 */
using System;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Expressions
{
    public class And : Expression
    {
        public And(Context context, JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            foreach (var argument in arguments)
            {
                var current = Convert.ToBoolean(argument);
                if (!current)
                    return false;
            }
            return true;
        }
    }
}
