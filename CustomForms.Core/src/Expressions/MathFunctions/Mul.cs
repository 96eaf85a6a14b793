/*
 * Multiplies arguments parsed as doubles, so 2, 3 and 4 give 24.0; no arguments give null, and any
 * unparseable argument makes the whole result null.
 */
using CustomForms.Core.Expressions;

namespace CustomForms.Core.Expressions.MathFunctions
{
    public class Mul : Expression
    {
        internal Mul(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            if (arguments.Length == 0)
            {
                return null;
            }

            // A single argument is returned as is, without parsing, so a lone abc comes back as
            // abc rather than null.
            if (arguments.Length == 1)
            {
                return arguments[0];
            }

            double mulValue = 1;

            foreach (var argument in arguments)
            {
                if (double.TryParse(argument?.ToString(), out double argumentValue))
                {
                    mulValue *= argumentValue;
                }
                else
                {
                    return null;
                }
            }

            return mulValue;
        }
    }
}
