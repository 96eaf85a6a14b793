/*
 * Adds all arguments parsed as doubles, so 1, 2.5 and 3 give 6.5; with no arguments the result is
 * 0, and any null or unparseable argument makes the result null.
 */
using CustomForms.Core.Expressions;

namespace CustomForms.Core.Expressions.MathFunctions
{
    public class Sum : Expression
    {
        internal Sum(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            double sum = 0;

            foreach (var argument in arguments)
            {
                if (double.TryParse(argument?.ToString(), out double argumentValue))
                {
                    sum += argumentValue;
                }
                else
                {
                    return null;
                }
            }

            return sum;
        }
    }
}
