/*
 * Divides the first of exactly two arguments by the second, both parsed as doubles, so 7 and 2
 * give 3.5.
 */
using CustomForms.Core.Expressions;

namespace CustomForms.Core.Expressions.MathFunctions
{
    public class Div : Expression
    {
        internal Div(Context context, Newtonsoft.Json.Linq.JArray expression) : base(context, expression)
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

            // A divisor of zero returns null instead of an infinite result, just as a wrong
            // argument count or unparseable input does.
            if (right == default)
            {
                return null;
            }

            return left / right;
        }
    }
}
