/*
 * Subtracts the second of exactly two arguments from the first, both parsed as doubles, so 10 and
 * 4 give 6.0; a different argument count or any unparseable argument yields null.
 */
using CustomForms.Core.Expressions;

namespace CustomForms.Core.Expressions.MathFunctions
{
    public class Sub : Expression
    {
        internal Sub(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
        {
        }

        public override object Apply(string key, params object[] arguments)
        {
            if (arguments.Length != 2)
            {
                return null;
            }

            var isValidLeft = double.TryParse(arguments[0]?.ToString(), out var left);
            var isValidRight = double.TryParse(arguments[1]?.ToString(), out var right);

            if (!isValidLeft || !isValidRight)
            {
                return null;
            }

            return left - right;
        }
    }
}
